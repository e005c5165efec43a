using System;
using System.ServiceProcess;
using System.ServiceModel;

namespace GalroNix
{
    public class GalroNixService : ServiceBase
    {

        private System.ComponentModel.IContainer components = null;

        public GalroNixService()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private ServiceHost host;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "GalroNixService";
        }
        
        protected override void OnStart(string[] args)
        {
            Program.status = "starting";
            Log.WriteLine("Starting v." + DalleRio.Versioning.Version);
            if (!Configuration.GetConfiguration())
            {
                Log.WriteLine("Error, code 007");
                return;
            }
            host = new ServiceHost(typeof(ConfigService), new Uri("net.pipe://localhost"));
            host.AddServiceEndpoint(typeof(IConfigService), new NetNamedPipeBinding(), "PipeConfigService");
            host.Open();
            if (Configuration.IsCorrect())
            {
                Program.StartWatcher();

                if (!Program.status.Equals("license"))
                {
                    Log.WriteLine("Running");
                    Program.status = "running";
                }
            }
            else
            {
                Log.WriteLine("Error, code 012");
                Program.status = "idle";
            }
        }

        protected override void OnStop()
        {
            if (host != null) host.Close();
            Program.StopWatcher();
            Program.status = "stopped";
            Log.WriteLine("Stopped");
        }

    }
}
