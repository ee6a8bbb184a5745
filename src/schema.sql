CREATE TABLE Event (EventKey INTEGER PRIMARY KEY, BusinessObjectName TEXT NOT NULL, Name TEXT NOT NULL);
CREATE TABLE EventHandler (HandlerKey INTEGER PRIMARY KEY, Event INTEGER NOT NULL REFERENCES Event, HandlerDisplayName TEXT NOT NULL);
CREATE TABLE Class (Code TEXT PRIMARY KEY, Description TEXT, EffectiveDate TEXT, ExpireDate TEXT,
	DueDateFormula INTEGER REFERENCES EventHandler, DelinquentDateFormula INTEGER REFERENCES EventHandler);
CREATE TABLE Account (Code TEXT PRIMARY KEY, ClassCode TEXT REFERENCES Class);
INSERT INTO Event VALUES (1, 'BillType', 'DueDateFormula'), (2, 'BillType', 'DelinquentDateFormula');
INSERT INTO EventHandler VALUES (2, 1, 'Net 30 Days'), (3, 1, 'End Of Next Month'), (4, 2, 'Due Date Plus 15 Days'), (5, 2, 'Due Date Plus 30 Days');
