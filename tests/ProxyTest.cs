/*
 * Tests the server proxy and the user-operation bridge against the model built by Model.Create.
 * One test publishes the proxy and runs a client against it. Another loads user operations from
 * UserCode.dll and calls them on the object with oid 1:1. The last two work through PDMeta
 * instances joined to the server directly, checking lock groups and a commit that fails a
 * mandatory-attribute check. Each test gets a fresh server, since xUnit builds a new instance per
 * test.
 */
using System;
using System.IO;
using AppServer;
using de.talviza.pd.janusServerProxy;
using Example;
using Xunit;

namespace Tests
{
	// P1, P2, P3: the server proxy on the stand-in server, as the example host joins them.
	public class ProxyTest
	{
		private readonly ClientInfoImpl client;
		private readonly Server server;

		public ProxyTest()
		{
			server = Model.Create(out client);
		}

		[Fact]
		public void ClientReadsAndWritesThroughPublishedProxy()
		{
			// Stopped in finally, so a failed assertion does not leave the proxy published.
			JanusServerProxy proxy = ProxyHost.StartServer(server);
			try {
				string output = Helpers.ConsoleOutput(() => ProxyHost.RunClient("1:2", "name", "Benjamin"));
				// Carriage returns are dropped, so the check does not depend on the platform's
				// line ending.
				Assert.Contains("name = Ben\n", output.Replace("\r", ""));
				Assert.Contains("after setAttribute: name = Benjamin", output);
				Assert.Contains("unregisterClient", output);
				Assert.Equal("Benjamin", server.getPDClass().ptr("1:2", client).getAttribute("name"));
				// The published proxy stays reachable however long it is left idle.
				Assert.Null(proxy.InitializeLifetimeService());
			}
			finally {
				proxy.stop();
			}
		}

		[Fact]
		public void UserOperationsRunWithConvertedParameters()
		{
			IPDObject anna = server.getPDClass().ptr("1:1", client);
			JanusDotNetServerOperations operations = new JanusDotNetServerOperations();
			operations.init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserCode.dll"), server);

			// The result and the stored age both change from 41 to 42.
			Assert.Equal(42, operations.callOperation1("UserCode.Person", "birthday", anna));
			Assert.Equal("42", anna.getAttribute("age"));

			string[] outParams;
			int older = operations.callOperation2("UserCode.Person", "review", anna,
				new string[] { "at ", "20", "1.1", "true" }, out outParams);
			Assert.Equal(1, older);
			Assert.Equal(new string[] { "at ACME", "1", "5500", "True" }, outParams);
			Assert.Equal("5500", anna.getAttribute("salary"));

			Assert.ThrowsAny<Exception>(() => operations.callOperation1("UserCode.Person", "noSuchOperation", anna));
			// "twenty" cannot become a number, and Throws demands a FormatException of exactly
			// that type.
			Assert.Throws<FormatException>(() => operations.callOperation2("UserCode.Person", "review", anna,
				new string[] { "at ", "twenty", "1.1", "true" }, out outParams));

			// An object of a class without a .NET class still comes back, and the iteration goes on.
			server.DotNetClasses.Remove(1);
			PDObject acme = PDMeta.Instance.PDClass.ptr("2:3", new ClientInfo(client));
			PDIterator employees = acme.createIterator("employees", "", "age");
			Assert.Equal("Ben", employees.first().getAttribute("name"));
			Assert.Equal("Anna", employees.next().getAttribute("name"));
		}

		[Fact]
		public void SecondLockIsRefused()
		{
			PDClass pdClass = PDMeta.createInstance(server, null, false).PDClass;
			PDObject anna = pdClass.ptr("1:1", new ClientInfo(client));
			int first = pdClass.newLockGroup(), second = pdClass.newLockGroup();
			Assert.True(pdClass.createLock(anna, LockMode.LockAll, first, anna.ClientInfo));
			// A second lock group cannot lock the object, and a transaction in that group cannot
			// be started. Removing the first group frees the lock.
			Assert.False(pdClass.createLock(anna, LockMode.LockAll, second, anna.ClientInfo));
			Assert.Throws<CreatTransactionException>(() => pdClass.newTransaction(anna, second, anna.ClientInfo));
			pdClass.removeLockGroup(first);
			Assert.True(pdClass.createLock(anna, LockMode.LockAll, second, anna.ClientInfo));

			// A PDMeta that was never joined to a server disposes cleanly.
			new PDMeta().Dispose();
		}

		[Fact]
		public void CommitWithEmptyMandatoryAttributeIsRefused()
		{
			PDMeta meta = PDMeta.createInstance(server, null, false);
			PDObject anna = meta.PDClass.ptr("1:1", new ClientInfo(client));
			PDObject trans = meta.PDClass.newTransaction(anna, meta.PDClass.newLockGroup(), anna.ClientInfo);
			trans.setAttribute("name", "");
			trans.setAttribute("age", "50");
			int error = trans.checkConstraintsAndCommit(anna, false);
			// The commit is refused as a whole, so the valid age is not written either.
			Assert.NotEqual(0, error);
			Assert.Contains("mandatory", meta.errorMessage(error));
			Assert.Equal("41", anna.getAttribute("age"));

			trans.setAttribute("name", "Anna");
			// The same transaction commits once the name is set again.
			Assert.Equal(0, trans.checkConstraintsAndCommit(anna, false));
			Assert.Equal("50", anna.getAttribute("age"));
		}
	}
}
