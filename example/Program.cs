using System;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.Services.RobApi;
using ValleTia.OnlineMonitor;

/// <summary>
/// The start: does the host's part and no more. It registers the add-in's commands, opens the
/// controller folder given on the command line, adds it to the host and runs the host window.
/// </summary>
public static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Application.Run(Start(args[0]));
    }

    public static HostWindow Start(string controllerFolder)
    {
        HostWindow host = UIEnvironment.MainWindow;
        host.AddCommand("OnlineMonitor", "Online Monitor", new OnlineMonitorCmd());
        host.AddCommand("CollisionAvoidanceHandCfg", "Collision avoidance hand configuration", new CollisionAvoidanceHandCfg());
        host.AddCommand("OnlineMonitorShowKinLimitations", "Show kinematic limitations");
        host.AddCommand("OnlineMonitorShowCAObjects", "Show collision-avoidance objects");
        host.AddCommand("OnlineMonitorRefresh", "Refresh");
        ControllerManager.AddController(new ControllerObjectReference(RobControllerConnection.Open(controllerFolder)));
        return host;
    }
}
