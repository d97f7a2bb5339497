// Stands in for the maker's MMSDK constants: the message codes of the back-end service and the
// 3-D client, and the simulation's abnormal states. Codes at or above UnityPlan go to the 3-D client.
namespace MMSDK
{
    public static class MMConst
    {
        public enum PlanHMICmd
        {
            AboutInfo = 1,
            WindowsState = 2,
            ActivedAbnormal = 3,
            UnityPlan = 100,
        }

        public enum PlanEMCmd
        {
            InitInfo = 101,
            Check = 102,
            SimulateKinenatics7TrsfUnity = 103,
        }

        public enum StateAbnormalType
        {
            MANUALSTOP = 1,
            PHI_LIMIT = 2,
            COLLISION = 3,
        }
    }
}
