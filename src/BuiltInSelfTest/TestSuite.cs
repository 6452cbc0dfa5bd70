using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// An instance of this class represents a test suite - that is, a collection of
	/// test cases or other test suites.
	///
	/// The intended use of the TestSuite is to override the Name property and
	/// call the Add method to build the collection of test cases.
	/// </summary>
	internal abstract class TestSuite : CollectionBase, ITestSuite
	{
		public TestSuite()
		{

		}

		/// <summary>
		/// The name of the test suite.
		/// </summary>
		public abstract string Name { get;}

		/// <summary>
		/// Run all test cases in the collection.
		/// </summary>
		/// <param name="testReport">Object for reporting results and test information.</param>
		/// <param name="abortCallback">A delegate to use for indicating a user abort condition in a test case.</param>
		public void Run(ITestReport testReport, AbortCallback abortCallback)
		{
			if (testReport == null)
				throw new ArgumentNullException("testReport");

			// Add locks the same object, so no test can be added while the suite runs. The count
			// is taken once, inside the lock.
			lock(this)
			{
				int count = InnerList.Count;
		
				for (int i = 0; i < count; i++)
				{
					// Disabled entries are skipped without a log entry.
					if (this[i].Enabled == true)
					{
						// A failing test is logged and the loop goes on with the next one.
						try
						{
							this[i].Run(testReport, abortCallback);
						}
						catch(Exception e)
						{
							testReport.Log(TestResult.Failed, "Test \"" +
								this[i].Name + "\" failed:\r\n " + e.Message);
						}
						catch
						{
							// Catches exceptions that do not derive from System.Exception, which
							// carry no message.
							testReport.Log(TestResult.Failed, "Test \"" +
								this[i].Name + "\"failed.\r\n Non-CLS compliant exception");
						}
					}
				}
			}
		}

		/// <summary>
		/// Add a new test case with the implementation given by the object
		/// implementing ITestCaseImpl.
		/// </summary>
		/// <param name="tcimpl">The implementation of the test.</param>
		public virtual int Add(ITestCaseImpl tcimpl)
		{
			if (tcimpl == null)
				throw new ArgumentNullException("tcimpl");

			// Each implementation is wrapped in its own TestCase. The returned index is its
			// position in the run order.
			TestCase testCase = new TestCase(tcimpl);
			int idx;

			lock(this)
			{
				idx = InnerList.Add(testCase);
			}

			return idx;
		}

		/// <summary>
		/// Return the number of items in the collection.
		/// </summary>
		public new int Count { get { return InnerList.Count; } }

		/// <summary>
		/// Return the test case or suite with index <i>index</i>.
		/// </summary>
		/// <param name="index">The index of the item to return.</param>
		/// <returns>The ITestCase in position <i>index</i>.</returns>
		public virtual ITestCase this[int index] 
		{ 
			get
			{
				return (ITestCase)InnerList[index];
			}
		}

		/// <summary>
		/// Return the test case or suite with name <i>name</i>. If there is more than
		/// one test or suite with that name, the first one is returned.
		/// </summary>
		/// <param name="name">The name of the item to return.</param>
		/// <returns>The ITestCase in with <i>name</i>.</returns>
		public virtual ITestCase this[string name]
		{
			get 
			{
				if (name == null)
					throw new ArgumentNullException("name");

				int count = InnerList.Count;

				for (int i = 0; i < count; i++)
				{
					// Case-sensitive exact match, and the loop takes no lock.
					if (this[i].Name == name)
						return this[i];
				}

				// No match gives null rather than an exception.
				return null;
			}
		}
	}
}
