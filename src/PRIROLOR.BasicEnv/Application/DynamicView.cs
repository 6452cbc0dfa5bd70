using System;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The main view of the instrument: the main form and the application controller that fills
	/// it. DisplayManager creates it in ShowMain. The controller is set on the form before any page
	/// is built, because every controller reads it from the form when it is created.
	/// </summary>
	public class DynamicView : IDisposable
	{
		private IModel model;
		private DynamicForm form;
		private ApplicationController applicationController;

		// Login panel: the model's login thread waits on loginDone until the user confirms or the
		// panel is cancelled.
		private ManualResetEvent loginDone = new ManualResetEvent(false);
		private IPersistentDataUser loginUser;
		private int loginUserIndex;

		public DynamicView(IModel model, DisplayManager displayManager, bool topLevel)
		{
			this.model = model;
			form = new DynamicForm(model, displayManager, topLevel);
			applicationController = new ApplicationController(model, form);
			form.ApplicationController = applicationController;
		}

		public DynamicForm MainForm
		{
			get { return form; }
		}

		public ApplicationController ApplicationController
		{
			get { return applicationController; }
		}

		public void Show()
		{
			form.Show();
		}

		public void Close()
		{
			CancelLoginPanel();
			if (form.InvokeRequired)
				form.Invoke(new ThreadStart(form.Close));
			else
				form.Close();
		}

		/// <summary>
		/// Shows the login panel with the users of the instrument and waits until the user
		/// confirms one. Called from the model's login thread; returns null when the panel is
		/// cancelled.
		/// </summary>
		public IPersistentDataUser ShowLoginPanel()
		{
			loginDone.Reset();
			loginUser = null;
			form.Invoke(new ThreadStart(OpenLoginPanel));
			loginDone.WaitOne();
			return loginUser;
		}

		public void CancelLoginPanel()
		{
			loginUser = null;
			if (form.IsHandleCreated && form.LoginPanel.Visible)
				form.BeginInvoke(new ThreadStart(CloseLoginPanel));
			loginDone.Set();
		}

		private void OpenLoginPanel()
		{
			IPersistentDataUserCollection users = model.PersistentData.Users;
			loginUserIndex = 0;
			for (int i = 0; i < users.Count; i++)
			{
				if (model.CurrentUser != null && users[i].Name == model.CurrentUser.Name)
					loginUserIndex = i;
			}
			form.LoginPanel.UserText = model.Localization.GetString("GUI.Login.User");
			form.LoginPanel.OkText = model.Localization.GetString("GUI.Login.OK");
			form.LoginPanel.UserNameText = users.Count > 0 ? users[loginUserIndex].Name : "";
			form.LoginPanel.UserNameClick += new EventHandler(LoginPanel_UserNameClick);
			form.LoginPanel.OkClick += new EventHandler(LoginPanel_OkClick);
			form.LoginPanel.Visible = true;
			form.LoginPanel.BringToFront();
			form.LoginPanelActiveElementManager.Start();
			form.LoginPanelActiveElementManager.SetActive(form.LoginPanel.okLabel);
		}

		private void CloseLoginPanel()
		{
			form.LoginPanel.UserNameClick -= new EventHandler(LoginPanel_UserNameClick);
			form.LoginPanel.OkClick -= new EventHandler(LoginPanel_OkClick);
			form.LoginPanel.Visible = false;
		}

		// The user name steps on to the next user of the instrument.
		private void LoginPanel_UserNameClick(object sender, EventArgs e)
		{
			IPersistentDataUserCollection users = model.PersistentData.Users;
			if (users.Count == 0)
				return;
			loginUserIndex = (loginUserIndex + 1) % users.Count;
			form.LoginPanel.UserNameText = users[loginUserIndex].Name;
		}

		private void LoginPanel_OkClick(object sender, EventArgs e)
		{
			IPersistentDataUserCollection users = model.PersistentData.Users;
			loginUser = users.Count > 0 ? users[loginUserIndex] : null;
			CloseLoginPanel();
			loginDone.Set();
		}

		public void Dispose()
		{
			CancelLoginPanel();
			if (applicationController != null)
			{
				applicationController.Dispose();
				applicationController = null;
			}
			if (form != null)
			{
				form.Dispose();
				form = null;
			}
		}
	}
}
