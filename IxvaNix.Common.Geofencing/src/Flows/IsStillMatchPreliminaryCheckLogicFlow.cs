/*
 * Gates only IsStillMatch with a preliminary check, answering it as check AND target; every other
 * query goes straight to target.
 */
namespace IxvaNix.Common.Geofencing.Flows
{
    public class IsStillMatchPreliminaryCheckLogicFlow : CombinedLogicFlow
    {
        public IsStillMatchPreliminaryCheckLogicFlow(IDetectionAlgorithm preliminaryCheckAlgorithm, IDetectionAlgorithm targetAlgorithm)
            : base(0, 1, 0, 0, targetAlgorithm, new AndLogicFlow(preliminaryCheckAlgorithm, targetAlgorithm))
        {
        }
    }
}
