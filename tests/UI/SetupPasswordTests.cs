/*
 * Calls the private IsPasswordValid of an uninitialized SetupPageController whose model and
 * current template are transparent proxies that keep property writes in a dictionary. Each call
 * builds a new model proxy, but the template proxy is a field, so the PasswordInfo written to it
 * can be checked after the call. xUnit creates a new class instance per test, so the template
 * starts empty in every test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using PRIROLOR.BasicEnv.Application;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// The password that locks the setup of a template (SetupPageController): at least two
    /// characters besides spaces, none of the reserved characters; a valid one is stored in the
    /// template.
    /// </summary>
    public class SetupPasswordTests
    {
        // Answers property reads from a dictionary and records property writes; enough for the
        // model and template members the password check touches.
        private class PropertyProxy : RealProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public PropertyProxy(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object result = null;
                // A setter stores its single argument under the property name without the set_
                // prefix; a getter returns the stored value or null, and any other call returns
                // null.
                if (call.MethodName.StartsWith("set_"))
                    Values[call.MethodName.Substring(4)] = call.Args[0];
                else if (call.MethodName.StartsWith("get_"))
                    Values.TryGetValue(call.MethodName.Substring(4), out result);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly PropertyProxy template = new PropertyProxy(typeof(IPersistentDataTemplate));

        private bool IsPasswordValid(string password)
        {
            PropertyProxy model = new PropertyProxy(typeof(IModel));
            model.Values["CurrentTemplate"] = template.GetTransparentProxy();
            // No constructor runs; GC.SuppressFinalize keeps the finalizer from running on this
            // partly built object.
            SetupPageController page = (SetupPageController)FormatterServices.GetUninitializedObject(typeof(SetupPageController));
            GC.SuppressFinalize(page);
            // The model field is declared on the Controller base class, so it is looked up there
            // rather than on SetupPageController.
            typeof(Controller).GetField("model", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(page, model.GetTransparentProxy());
            return (bool)typeof(SetupPageController).GetMethod("IsPasswordValid", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(page, new object[] { password });
        }

        [Fact]
        public void ValidPasswordIsStoredInTheTemplate()
        {
            Assert.True(IsPasswordValid("ab"));
            Assert.Equal("ab", template.Values["PasswordInfo"]);
        }

        [Fact]
        public void PasswordShorterThanTwoCharactersIsRefused()
        {
            // Only the single a is not a space, so the password is refused and PasswordInfo is
            // never written.
            Assert.False(IsPasswordValid(" a "));
            Assert.False(template.Values.ContainsKey("PasswordInfo"));
        }

        [Fact]
        public void PasswordWithAReservedCharacterIsRefused()
        {
            Assert.False(IsPasswordValid("ab*"));
        }
    }
}
