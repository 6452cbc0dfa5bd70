using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Application;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// The hard keys of the instrument as DynamicForm.ReceiveKey hands them on: a page that
    /// subscribed to a key event gets the key instead of the command dispatcher.
    /// </summary>
    public class KeyMappingTests
    {
        // ReceiveKey reads only its key fields on these paths, so the form is used without its
        // native controls.
        private static DynamicForm NewForm()
        {
            DynamicForm form = (DynamicForm)FormatterServices.GetUninitializedObject(typeof(DynamicForm));
            GC.SuppressFinalize(form);
            return form;
        }

        private static string Pressed(DynamicForm form, Keys key)
        {
            string raised = null;
            form.ResetKeyPressed = (s, e) => raised = "Reset";
            form.PauseContinueKeyPressed = (s, e) => raised = "PauseContinue";
            form.EventKeyPressed = (s, e) => raised = "Event";
            form.BackEraseKeyPressed = (s, e) => raised = "BackErase";
            form.ReceiveKey(new KeyEventArgs(key));
            return raised;
        }

        [Theory]
        [InlineData(Keys.F5, "Reset")]
        [InlineData(Keys.F6, "PauseContinue")]
        [InlineData(Keys.F9, "Event")]
        [InlineData(Keys.Back, "BackErase")]
        public void KeyGoesToItsHandler(Keys key, string expected)
        {
            Assert.Equal(expected, Pressed(NewForm(), key));
        }

        [Fact]
        public void KeyIsIgnoredWhileAnotherKeyIsHeld()
        {
            DynamicForm form = NewForm();
            typeof(DynamicForm).GetField("pressedKey", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(form, Keys.F6);
            Assert.Null(Pressed(form, Keys.F5));
        }

        [Fact]
        public void DigitKeyIsOnlyAHardKeyOnAPocketPC()
        {
            Assert.Null(Pressed(NewForm(), Keys.D5));
        }
    }
}
