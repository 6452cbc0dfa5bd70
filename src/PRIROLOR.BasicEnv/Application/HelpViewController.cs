using System;
using System.Collections;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The view of the Help page: shows the help text of the view the user came from. A help text
	/// holds plain text and links "[link][target]Key[/target]Caption[/link]"; a link shows the
	/// text of its key. Contents and About show the instrument's contents and about texts, Back
	/// returns to the text shown before.
	/// </summary>
	public class HelpViewController : ViewController
	{
		private const string LinkStart = "[link]";
		private const string LinkEnd = "[/link]";
		private const string TargetStart = "[target]";
		private const string TargetEnd = "[/target]";

		private CppHelpPanel helpPanel;
		private HelpPageController pageController;
		private string type;
		private string currentText;
		private Stack history = new Stack();

		public HelpViewController(IModel model, DynamicForm parent, HelpPageController pageController, string type)
			: base(model, parent)
		{
			this.pageController = pageController;
			this.type = type;

			theViewPanel.Location = new Point(0, 2 * CppControlStyle.LineHeight);

			helpPanel = new CppHelpPanel(theViewPanel);
			helpPanel.Size = new Size(240, 240);
			helpPanel.Location = new Point(0, 0);
			helpPanel.Row = 2;
			helpPanel.ElementClass = ElementClass.HelpPanel;
			helpPanel.LinkClick += new EventHandler(helpPanel_LinkClick);
			theViewPanel.CppControls.Add(helpPanel);
			this.Scrollable = helpPanel;

			InitActiveElementManager();
			this.TabbedView = false;
			this.Visible = false;
			Controller.viewName = "";
		}

		public override void OnEnter()
		{
			base.OnEnter();
			history.Clear();
			ShowText(pageController.currentHelpText);
		}

		/// <summary>
		/// Shows the contents of the instrument's help.
		/// </summary>
		public void Contents()
		{
			ShowTopic(HelpPrefix() + ".Contents");
		}

		/// <summary>
		/// Shows the about text of the instrument.
		/// </summary>
		public void About()
		{
			ShowTopic(HelpPrefix() + ".About");
		}

		/// <summary>
		/// Returns to the text shown before the last link, Contents or About.
		/// </summary>
		public void Back()
		{
			if (history.Count > 0)
				ShowText((string)history.Pop());
		}

		private string HelpPrefix()
		{
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					return "Help2270";
				case InstrumentTypes.Type2250Light:
					return "HelpLight";
				case InstrumentTypes.Type2250MatronLight:
					return "HelpMatronLight";
				default:
					return "Help";
			}
		}

		private void ShowTopic(string key)
		{
			if (currentText != null)
				history.Push(currentText);
			ShowText(model.Localization.GetString(key));
		}

		private void ShowText(string text)
		{
			currentText = text == null ? "" : text;
			helpPanel.Clear();
			int pos = 0;
			while (pos < currentText.Length)
			{
				int link = currentText.IndexOf(LinkStart, pos);
				if (link < 0)
				{
					helpPanel.AddText(currentText.Substring(pos));
					break;
				}
				if (link > pos)
					helpPanel.AddText(currentText.Substring(pos, link - pos));
				int end = currentText.IndexOf(LinkEnd, link);
				if (end < 0)
				{
					helpPanel.AddText(currentText.Substring(link));
					break;
				}
				string body = currentText.Substring(link + LinkStart.Length, end - link - LinkStart.Length);
				string target = null;
				int t0 = body.IndexOf(TargetStart);
				int t1 = body.IndexOf(TargetEnd);
				if (t0 >= 0 && t1 > t0)
				{
					target = body.Substring(t0 + TargetStart.Length, t1 - t0 - TargetStart.Length);
					body = body.Substring(0, t0) + body.Substring(t1 + TargetEnd.Length);
				}
				helpPanel.AddLink(body, target);
				pos = end + LinkEnd.Length;
			}
			helpPanel.UpdatePanel();
			InitActiveElementManager();
			activeElementManager.Start();
		}

		private void helpPanel_LinkClick(object sender, EventArgs e)
		{
			string target = ((CppHelpPanel.LinkClickEventArgs)e).LinkClickArgs as string;
			if (target != null)
				ShowTopic(target);
		}

		// The view is built in code; the page writes and reads its own element.
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if (disposing)
					{
						helpPanel.LinkClick -= new EventHandler(helpPanel_LinkClick);
						theViewPanel.CppControls.Remove(helpPanel);
						helpPanel.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
}
