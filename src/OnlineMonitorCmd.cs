/*
 * Provides the command that opens the online monitor for a controller and is disabled for station
 * controllers; otherwise it follows the shared availability check. If a window holding an
 * OnlineMonitorCtrl is found for the controller root, that window is activated. Otherwise a new
 * document window is built, registered, and its control is initialised.
 */
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Environment;
using Controller;
using RobotStudio.Services.RobApi;
using RobotStudio.UI.Controller;
using RobotStudio.UI.Controller.Commands;
using System.Threading;
using System.Threading.Tasks;

namespace ValleTia.OnlineMonitor
{

    /// <summary>
    /// Command to start the Online monitor UserControl.
    /// </summary>
    public class OnlineMonitorCmd : ControllerCommandHandlerBaseAsync
    {
        protected override bool OnUpdateUi(string id, ControllerObjectReference sel, RobControllerConnection conn, ref string disabledReason, ref bool btnChecked)
        {
            // not for station controller
            if (sel.IsStationController)
            {
                disabledReason = Resource.NotSupportedStnController;
                return false;
            }

            return ControllerCommandHelper.CheckCtrlAvailability(conn, null,
                     false, true, true, out disabledReason, false, true);
        }

        /// <summary>
        /// Executes the command and selects window to be opened.
        /// </summary>
        /// <param name="id">The id of the command.</param>
        /// <param name="sel">The selected controller.</param>
        /// <param name="conn">The RobControllerConnection.</param>
        /// <param name="cancellationToken">The CancellationToken.</param>
        protected override async Task OnExecuteAsync(string id, ControllerObjectReference sel, RobControllerConnection conn, CancellationToken cancellationToken)
        {
            Window wnd = ControllerWindowManager.FindControllerWindowByControlType<OnlineMonitorCtrl>(sel.Root);
            if (wnd != null)
            {
                Window.ActiveWindow = wnd;
            }
            else
            {
                wnd = new DocumentWindow();
                // All tabs are hidden by default, and only the Controller and RAPID tabs are made
                // visible for this window.
                wnd.DefaultTabVisibility = false;
                wnd.SetTabVisibility("Controller", true);
                wnd.SetTabVisibility("RAPID", true);

                OnlineMonitorCtrl monitorCtrl = new OnlineMonitorCtrl(conn);

                wnd.Control = monitorCtrl;
                // The window is registered under the controller root, with the caption of the
                // OnlineMonitor command button, before initialisation is awaited, so it is already
                // in place while InitializeAsync runs.
                ControllerWindowManager.AddControllerWindow(wnd, sel.Root, CommandBarButton.FromID("OnlineMonitor").Caption);

                await monitorCtrl.InitializeAsync();
            }
        }
    }
}
