using CubeProgrammer.BriviTo.Online;
using CubeProgrammer.Interfaces;

namespace CubeProgrammer.BriviTo.Offline
{
    /// <summary>
    /// PY-Programmer: the same link protocol as the PY-Link, reporting each step in the log.
    /// </summary>
    class OfflineProgrammer : OnlineProgrammer, IOperationNotification
    {
        private int totalSteps;

        public void TotalSteps(int OperationNum)
        {
            totalSteps = OperationNum;
        }

        public void OnStepBegin(int StepIndex)
        {
            LogInfo($"Step {StepIndex + 1}/{totalSteps}");
        }

        public void OnStepEnd(int StepIndex)
        {
            LogInfo($"Step {StepIndex + 1}/{totalSteps} done");
        }
    }

    public class OfflineProgrammerArgs : OnlineProgrammerArgs
    {
    }
}
