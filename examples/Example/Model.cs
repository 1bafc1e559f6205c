/*
 * Builds the example's in-memory Server: a Person class with seven attributes, a Company class
 * with two, a relation between them, two Person operations, a Status enum, one string and the .NET
 * type names for both class ids. It then creates three objects through a new client, connects both
 * persons to the company and makes Anna that client's user object. The server is returned, and the
 * client comes back through the out parameter.
 */
using AppServer;
using de.talviza.pd.janusServerProxy;

namespace Example
{
	/// <summary>Fills the stand-in server with the example's small model and a few objects.</summary>
	public static class Model
	{
		public static Server Create(out ClientInfoImpl client)
		{
			Server server = new Server { ModelName = "example" };
			ClassDef person = server.AddClass(1, "Person", null, "Person");
			server.AddAttribute(person, "name", "string", TypeId.String, "Name", TypeFlag.Mandatory);
			server.AddAttribute(person, "age", "int", TypeId.Int, "Alter");
			server.AddAttribute(person, "salary", "float", TypeId.Float, "Gehalt");
			server.AddAttribute(person, "active", "bool", TypeId.String, "Aktiv");
			server.AddAttribute(person, "status", "Status", TypeId.String, "Status");
			server.AddAttribute(person, "since", "date", TypeId.String, "Seit");
			server.AddAttribute(person, "code", "string", TypeId.String, "Kennung", TypeFlag.CStrValVariable);
			ClassDef company = server.AddClass(2, "Company", null, "Firma");
			server.AddAttribute(company, "name", "string", TypeId.String, "Name", TypeFlag.Mandatory);
			server.AddAttribute(company, "city", "string", TypeId.String, "Ort");
			// The role "employer" on Person has the inverse role "employees" on Company, which is
			// the role Person.review iterates to count colleagues.
			server.AddRelation(person, "employer", company, "employees");
			person.Operations.Add("birthday");
			person.Operations.Add("review");
			server.AddEnum("Status", "new", "active", "retired");
			server.Strings["okText"] = "OK";
			// The keys are the class ids given to AddClass above, so class 1 maps to
			// UserCode.Person, whose birthday and review operations RunOperations calls.
			server.DotNetClasses[1] = "UserCode.Person";
			server.DotNetClasses[2] = "UserCode.Company";

			client = new ClientInfoImpl();
			// Every value is passed as text, including age, salary, the boolean and the date, and
			// is stored as given.
			PDObjectImpl anna = server.Create(client, "Person", "name", "Anna", "age", "41", "salary", "5000",
				"active", "True", "status", "active", "since", "2019-4-1", "code", "A-1");
			PDObjectImpl ben = server.Create(client, "Person", "name", "Ben", "age", "29", "salary", "3500",
				"active", "False", "status", "new", "since", "2023-9-15", "code", "B-2");
			PDObjectImpl acme = server.Create(client, "Company", "name", "ACME", "city", "Bremen");
			// On a real object, connect also adds the inverse "employees" link on acme, so after
			// both calls ACME lists both persons.
			anna.connect("employer", acme, -1);
			ben.connect("employer", acme, -1);
			client.UserObject = anna;
			return server;
		}
	}
}
