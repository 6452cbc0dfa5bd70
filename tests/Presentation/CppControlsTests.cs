/*
 * Tests the presentation layer's native control wrappers by setting properties and raising input,
 * then reading back what the controls hold. Each test runs on a fresh class instance, so it gets
 * its own message window, which is created before any control and disposed afterwards. Labels
 * inside a panel inside a form keep their text, position, visibility and parent. A button's click
 * raised with InvokeClick reaches its Click handler, unless the containing form reports its screen
 * as locked. The box graph's layout and the dual bar graph's tick labels are checked against
 * worked numbers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Presentation;
using Xunit;

namespace Tests.Presentation
{
    /// <summary>The native controls of the presentation layer on the stand-in renderer, with
    /// their input coming back through CppMessageWindow.</summary>
    public class CppControlsTests : IDisposable
    {
        // The program creates the message window before its first control.
        readonly CppMessageWindow messageWindow = new CppMessageWindow();

        /// <summary>
        /// xUnit calls Dispose after each test, which releases the message window that test's
        /// controls used.
        /// </summary>
        public void Dispose() => messageWindow.Dispose();

        /// <summary>A form whose screen lock the test sets, as the main form of the program does.</summary>
        class LockingForm : Form, IModalContainer
        {
            /// <summary>
            /// Public fields let a test set the lock state up front and read back whether a
            /// locked-out action was reported.
            /// </summary>
            public bool Locked, ActionsInLock;
            public IModalControl ModalControl => null;
            public bool ScreenLocked => Locked;
            public bool ScreenAllLocked => false;
            public void UserActionInLock() => ActionsInLock = true;
        }

        [Fact]
        public void FormWithChildControlsKeepsWhatTheyAreGiven()
        {
            var form = new CppForm();
            var panel = new CppPanel(form);
            var label = new CppLabel(panel);
            label.Text = "12.3 dB";
            label.Location = new Point(10, 20);
            label.Visible = false;

            Assert.Equal("12.3 dB", label.Text);
            Assert.Equal(new Point(10, 20), label.Location);
            Assert.False(label.Visible);
            // Each of the seven characters of "12.3 dB" counts 7 pixels, so the width is 49.
            Assert.Equal(7 * 7, label.GetTextWidth());      // 7 characters of Tahoma 10
            Assert.Equal(panel.Handle, label.Parent.Handle);
            form.Dispose();
        }

        [Fact]
        public void ClickThroughMessageWindowReachesClickHandler()
        {
            using (var form = new LockingForm())
            {
                var button = new CppButton(new CppPanel(form));
                MouseEventArgs clicked = null;
                // The handler's event arguments are cast to MouseEventArgs so the test can read
                // the click position.
                button.Click += (s, e) => clicked = (MouseEventArgs)e;

                button.InvokeClick(3, 4);

                Assert.Equal(new Point(3, 4), clicked.Location);
                button.Dispose();
            }
        }

        [Fact]
        public void ClickWhileScreenLockedIsReportedNotDelivered()
        {
            using (var form = new LockingForm { Locked = true })
            {
                var button = new CppButton(new CppPanel(form));
                bool clicked = false;
                button.Click += (s, e) => clicked = true;

                button.InvokeClick(3, 4);

                Assert.False(clicked);
                // A locked screen makes the form's UserActionInLock run in place of the handler,
                // so ActionsInLock is set.
                Assert.True(form.ActionsInLock);
                button.Dispose();
            }
        }

        [Fact]
        public void BoxGraphLayoutGivesTheColourScaleItsWidth()
        {
            var form = new CppForm();
            var graph = new CppBoxGraph(new CppPanel(form), null);
            graph.Size = new Size(200, 100);

            graph.UpdateLayout(20);

            // With a width of 200 and a colour scale width of 20, the box gets 200 - 20 = 180.
            Assert.Equal(180, ((CppControl)((IBoxGraph)graph).Box).Width);
            Assert.Equal(20, ((CppControl)((IBoxGraph)graph).ColorScale).Width);
            form.Dispose();
        }

        [Fact]
        public void DualBarGraphLabelsFirstMiddleAndLastOfFiveAbsoluteTicks()
        {
            var form = new CppForm();
            var graph = new CppDualBarGraphPanel(new CppPanel(form));
            graph.ConvertDbToEngg += (s, e) => { };
            graph.IsAbsoluteValue = true;

            graph.NoOfTicks = 5;

            // The private tickmarks field holds every tick label joined by '/', and splitting it
            // gives one entry per tick.
            string[] ticks = ((string)typeof(CppDualBarGraphPanel).GetField("tickmarks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(graph)).Split('/');
            // A single space marks an unlabelled tick, so of the five ticks only the 1st, 3rd and
            // 5th carry labels.
            Assert.Equal(new[] { false, true, false, true, false }, Array.ConvertAll(ticks, t => t == " "));
            form.Dispose();
        }
    }
}
