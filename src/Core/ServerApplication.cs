namespace Welririx.Core
{
	using System;
	using System.IO;

	/// <summary> Makes the components that monikers name and reads the local strings. </summary>
	public static class ServerApplication
	{
		/// <summary> A new object of the type that the moniker names. </summary>
		public static object NewComponent(string p_Moniker, object p_Parent, User p_User)
		{
			return Activator.CreateInstance(typeof(ServerApplication).Assembly.GetType(p_Moniker, true));
		}

		/// <summary> A new object of the class behind interface T: INameX makes NameX. </summary>
		public static T NewComponent<T>()
		{
			return (T)NewComponent(typeof(T).Namespace + "." + typeof(T).Name.Substring(1), null, null);
		}

		public static class Strings
		{
			/// <summary> Reads the string id of Strings.txt into p_Text. </summary>
			public static Result LoadLocalString(ref string p_Text, object p_Source, string p_ID)
			{
				using (StreamReader reader = new StreamReader(typeof(ServerApplication).Assembly.GetManifestResourceStream("Strings.txt")))
				{
					for (string line; (line = reader.ReadLine()) != null; )
					{
						if (line.StartsWith(p_ID + "="))
						{
							p_Text = line.Substring(p_ID.Length + 1);
							return Result.Success;
						}
					}
				}
				return new Result(p_Source, 1L, ResultSeverity.Error, "No local string " + p_ID);
			}
		}
	}
}
