using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
   /// <summary>
   /// Makes installer tools such as InstallUtil run this class when the assembly is installed.
   /// </summary>
   [RunInstaller(true)]
   public class RpswDataCollectorServiceInstaller : Installer
   {
      private System.ComponentModel.IContainer components;
      private ServiceProcessInstaller  processInstaller;
      private ServiceInstaller serviceInstaller;


      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if ( disposing && (components != null) ) {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
      }
      #endregion
      /// <summary>
      /// <p>Constructor for the RpswDataCollectorServiceInstaller.</p>
      /// </summary>
      public RpswDataCollectorServiceInstaller()
        {
           // Service will run under system account
           processInstaller = new ServiceProcessInstaller();
           // LocalSystem has the administrative rights needed to create the event log source on
           // first use.
           processInstaller.Account = ServiceAccount.LocalSystem;
           Installers.Add(processInstaller);

           // Service will have Start Type of Automatic
           serviceInstaller = new ServiceInstaller();
           serviceInstaller.DisplayName = "FENVIVIA RPSW Support Data Collector Service";
           serviceInstaller.Description = "Collects data from FENVIVIA RPSW source to improve supportability.";
           // This is the same string EventLogger uses as its event source name.
           serviceInstaller.ServiceName = "RpswDataCollectorService";
           // The service control manager starts FENVIVIALoader first and will not start this
           // service if that one fails to start.
           serviceInstaller.ServicesDependedOn = new string[] {"FENVIVIALoader"};
           serviceInstaller.StartType = ServiceStartMode.Automatic;
           Installers.Add(serviceInstaller);
        }
   }
}
