using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Microsoft.AnalysisServices.AdomdClient;

namespace SetupHelper
{
	/// <summary>
	/// Installer runs this class at install time; the work happens only after the install
	/// completes.
	/// </summary>
	[RunInstaller(true)]
	public class InstallerSupport : System.Configuration.Install.Installer
	{
		private System.ComponentModel.IContainer components = null;

		// Constructor
		public InstallerSupport()
		{
			InitializeComponent();
		}

		private void InstallerSupport_AfterInstall(object sender, InstallEventArgs e)
		{
			// The setup program can complete registration on the server if it has
			// the server name on the command line
			if (!Context.Parameters.ContainsKey("Server"))
				return;
			

			// A parameter given with no value arrives as null or empty, so both are treated as
			// absent.
			string serverName = Context.Parameters["Server"];
			if (serverName == null || serverName.Length == 0)
				return;

			serverName = serverName.Trim();

			// Register the plugin with the server
			if (RegisterPlugin(serverName))
				RestartService(serverName);
		}

		private bool RegisterPlugin(string server)
		{
			// Register the plugin.
			AdomdConnection cn = new AdomdConnection();
			cn.ConnectionString = string.Format("Data Source={0}", server);
			try
			{
				cn.Open();

				// Format the statement to create the plugin's assembly object in the target server
				string commandText = Resources.DeploymentScript;
				// The deployment script is a format string whose {0} and {1} slots take the
				// plugin's name and its GUID; stray braces in the script would make Format throw,
				// which lands in the catch below.
				commandText = string.Format(
					commandText,
					@"Caldeto_Support_Vector_Machine",
					@"F9B1928C-53CC-11DC-92D2-51C855D89593");
				AdomdCommand command = new AdomdCommand();
				command.Connection = cn;
				command.CommandText = commandText;
				command.ExecuteNonQuery();
				cn.Close();
			}
			catch (Exception ec)
			{
				// Failure is not fatal to setup: the user sees manual-registration instructions
				// and the install log keeps the reason.
				string serverDescription = string.Format(Resources.ServerError, server);
				string message = Resources.ManualRegistration + "\r\n" + ec.Message;
				MessageBox.Show(message, serverDescription);
				Context.LogMessage(serverDescription);
				Context.LogMessage(ec.Message);
				return false;
			}
			finally
			{
				// Closes the connection when the script failed before Close was reached.
				cn.Dispose();
			}

			return true;
		}

		private bool RestartService(string server)
		{
			try
			{
				string instanceName = string.Empty;
				string serviceName = "MSSQLServerOLAPService";
				// Only a separator after the first character marks a named instance; "HOST\INST"
				// yields service "MSOLAP$INST", while a bare host keeps the default service name.
				int sep = server.IndexOf('\\');
				if (sep > 0)
				{
					instanceName = server.Substring(sep + 1);
					serviceName = string.Format("MSOLAP${0}", instanceName);
				}

				ServiceController[] controllers = ServiceController.GetServices();
				for (int i = 0; i < controllers.Length; i++)
				{
					ServiceController controller = controllers[i];
					if (0 == string.Compare(controller.ServiceName, serviceName, true))
					{
						// The target service is running
						if (controller.Status == ServiceControllerStatus.Running)
						{
							// Stop returns without waiting, so wait until the service has stopped
							// before starting it again.
							controller.Stop();
							// Give it a minute to stop
							controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
						}

						// Start the service
						controller.Start();
					}
				}
			}
			catch
			{
				// We expect some problems (for example if the account has
				// insufficient privileges to stop the service), but that
				// isn't necessarily an error condition - hence the lack of
				// any message handling code.
			}

			// Always true, whatever happened above, so callers cannot detect a failed restart.
			return true;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		private void InitializeComponent()
		{
			this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.InstallerSupport_AfterInstall);
		}
	}
}
