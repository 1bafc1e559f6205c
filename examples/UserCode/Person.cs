using de.talviza.pd.janusServerProxy;

namespace UserCode
{
	/// <summary>The application's wrapper of the model class Person, whose operations the server calls through .NET.</summary>
	public class Person : PDObject
	{
		public Person() { }

		/// <summary>An operation without parameters: one year older; returns the new age.</summary>
		public int birthday()
		{
			setIntAttribute("age", getIntAttribute("age") + 1);
			return getIntAttribute("age");
		}

		/// <summary>
		/// An operation with in and out parameters: multiplies the salary by factor (when raise is
		/// true), and tells the employer and how many of its employees are older than minAge.
		/// </summary>
		public int review(string prefix, int minAge, double factor, bool raise,
			out string employer, out int olderColleagues, out double salary, out bool active)
		{
			if (raise)
				setFloatAttribute("salary", getFloatAttribute("salary") * factor);
			Company company = getFirstLink("employer") as Company;
			employer = company == null ? "" : prefix + company.getAttribute("name");
			olderColleagues = 0;
			if (company != null) {
				PDIterator it = company.createIterator("employees", "", "age");
				for (PDObject p = it.first(); p != null; p = it.next())
					if (((Person)p).getIntAttribute("age") > minAge && p.OID != OID)
						olderColleagues++;
			}
			salary = getFloatAttribute("salary");
			active = getBoolAttribute("active");
			return olderColleagues;
		}
	}

	public class Company : PDObject
	{
		public Company() { }
	}
}
