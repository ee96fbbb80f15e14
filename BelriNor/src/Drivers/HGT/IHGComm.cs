using BelriNor.Drivers.HGT.Command;

namespace BelriNor.Drivers.HGT
{
    public interface IHGComm
    {
        /// <summary>
        /// Gets or sets the TargetControllerId.
        /// </summary>
        int TargetControllerId { get; set; }

        /// <summary>
        /// Sends a built command to the controller chosen by TargetControllerId, reporting the
        /// result as a bool.
        /// </summary>
        bool SendCommand(CommandBase command);
    }
}
