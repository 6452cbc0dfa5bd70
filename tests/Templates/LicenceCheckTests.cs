/*
 * Builds a minimal application model for the licence check LC and asserts that Valid is false. The
 * model has a template that requires the sound level meter's default licence, persistent data
 * whose resource management reads an empty licence file, and one version entry. A RealProxy
 * answers the template and data interfaces from a table. The licence file lives in a temporary
 * folder that is deleted afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Utility;
using Xunit;

namespace Tests.Templates
{
    /// <summary>The measurement machine's licence check (LC) on an instrument with no licence installed.</summary>
    public class LicenceCheckTests
    {
        /// <summary>An application model whose template, persistent data and version table are set by the test.</summary>
        private class LicensedModel : Model
        {
            public LicensedModel() : base(false) { }

            public ITemplateModel Template;
            public IPersistentData Data;
            public Hashtable Versions;

            /// <summary>
            /// Each overridden member returns the field the test sets, so LC sees exactly those
            /// values.
            /// </summary>
            public override ITemplateModel TemplateModel { get { return Template; } set { Template = value; } }
            public override IPersistentData PersistentData { get { return Data; } }
            public override Hashtable VersionInformation { get { return Versions; } }
        }

        /// <summary>Answers every property getter of an interface from a table; other calls return null.</summary>
        private class Answers<T> : RealProxy
        {
            private readonly Hashtable values;

            public Answers(Hashtable values) : base(typeof(T)) { this.values = values; }

            public T Object { get { return (T)GetTransparentProxy(); } }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // A property getter is looked up by the property's name, so get_RequiredLicense
                // becomes RequiredLicense; any other method is looked up by its own name.
                string name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
                // A name missing from the table gives null, and no out arguments are returned.
                return new ReturnMessage(values[name], null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void MeasuringIsRefusedWhenTheTemplateLicenceIsNotInstalled()
        {
            // A randomly named folder under the temp path keeps each run's licence file separate.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "licenses.lic");
            // An empty licence file means no licence is installed.
            File.WriteAllText(file, "");
            try
            {
                var resources = new PersistentDataResourceManagement(file, "123", ResourceManagementClass.StartupState.OnlyValidation);
                // Created without running any constructor, so neither LicensedModel's nor Model's
                // constructor code runs; only the fields set below hold values.
                var model = (LicensedModel)FormatterServices.GetUninitializedObject(typeof(LicensedModel));
                // The required licence is the template's only answer; any other member it is asked
                // for returns null.
                model.Template = new Answers<ITemplateModel>(new Hashtable { { "RequiredLicense", SLMModel.DefaultRequiredLicense(InstrumentTypes.Type2250) } }).Object;
                model.Data = new Answers<IPersistentData>(new Hashtable { { "ResourceManagement", resources } }).Object;
                model.Versions = new Hashtable { { "BZ7222", "4.1.1" } };

                Assert.False(new LC(model).Valid());
                resources.Dispose();
            }
            finally
            {
                // Deleted recursively whether or not the assertion passed.
                Directory.Delete(dir, true);
            }
        }
    }
}
