/*
 * Offers a controller command that opens the CAHandCfg dialog, but only for controllers whose MOC
 * configuration names a robot type containing "_14000_". When a controller is added, the handler
 * reads its configuration asynchronously and adds or removes its system id in a shared set.
 * OnUpdateUi then checks that set, together with availability, version, mastership and operating
 * state, before it enables the button. System ids are recorded only through the ControllerAdded
 * event subscribed in the constructor.
 */
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using RobotStudio.API.Internal;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.Retained;
using RobotStudio.UI.Controller;
using RobotStudio.UI.Controller.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RobotStudio.API;
namespace ValleTia.OnlineMonitor
{
    public class CollisionAvoidanceHandCfg : ControllerCommandHandlerBaseSync
    {
        /// <summary>
        /// System ids of added controllers for which IsYumi returned true; the event handler writes
        /// it and OnUpdateUi reads it.
        /// </summary>
        private HashSet<Guid> _yumiSystems = new HashSet<Guid>();

        public CollisionAvoidanceHandCfg()
        {
            ControllerManager.ControllerAdded += this.ControllerManager_ControllerAdded;
        }

        /// <summary>
        /// Being async void, this handler cannot report failure to a caller, so any error while
        /// reading configuration is logged and the set is left unchanged. A system id that is added
        /// again and no longer matches is removed.
        /// </summary>
        private async void ControllerManager_ControllerAdded(object sender, ControllerReferenceChangedEventArgs e)
        {
            try
            {
                if (await this.IsYumi(e.Controller))
                {
                    this._yumiSystems.Add(e.Controller.SystemId);
                }
                else
                {
                    this._yumiSystems.Remove(e.Controller.SystemId);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogException(ex, false);
            }
        }

        protected override void OnExecute(string id, ControllerObjectReference sel, RobControllerConnection conn)
        {
            DialogBox.Show(new CAHandCfg(sel.RobControllerConnection));
        }

        protected override bool OnUpdateUi(string id, ControllerObjectReference sel, RobControllerConnection conn, ref string disabledReason, ref bool btnChecked)
        {
            if (!ControllerCommandHelper.CheckCtrlAvailability(conn, null, false, true, false, out disabledReason, false, true))
                return false;
            if (!conn.CheckVersion(6, 3, 0))
                return false;
            if (!this._yumiSystems.Contains(sel.SystemId))
                return false;
            RobRetained retained = conn.GetRetained();
            // Under single-client mastership the command is disabled, with a message, while the
            // controller is in Auto mode or has motors on; other mastership policies skip this
            // check.
            if (conn.Mastership.Policy == RobMastershipPolicy.SingleClient && (retained.State.OperatingMode == RobControllerOperatingMode.Auto || retained.State.ControllerState == RobControllerState.MotorsOn))
            {
                disabledReason = Resource.MsgRequiresManualMotorsOff;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks every MECHANICAL_UNIT instance and follows its non-empty use_robot name to a ROBOT
        /// instance. It returns true as soon as that instance's use_robot_type contains "_14000_",
        /// skips units with no robot instance or type value, and returns false when no unit
        /// matches.
        /// </summary>
        private async Task<bool> IsYumi(ControllerObjectReference ctrl)
        {
            RobRetainedCfgDomain mocDomain = await ControllerManagerInternal.GetRobControllerConnection(ctrl).GetRetained().GetCfgDomain("MOC");
            RobRetainedCfgType mechUnitType = mocDomain.Types["MECHANICAL_UNIT"];
            RobRetainedCfgType robotType = mocDomain.Types["ROBOT"];
            foreach (RobRetainedCfgInstance mechUnitInstance in mechUnitType.Instances)
            {
                string useRobotInstance = mechUnitInstance.GetValue("use_robot");
                if (!string.IsNullOrEmpty(useRobotInstance))
                {
                    RobRetainedCfgInstance robotInstance = robotType.Instances[useRobotInstance];
                    string useRobotType = robotInstance?.GetValue("use_robot_type");
                    if (useRobotType != null && useRobotType.Contains("_14000_"))
                        return true;
                }
            }
            return false;
        }
    }
}
