/*
 * Gates both match queries with preliminary checks: IsMatch is first-check AND target,
 * IsStillMatch is second-check AND target, and range and position come from target. The
 * two-argument constructor uses one check for both.
 */
namespace IxvaNix.Common.Geofencing.Flows
{
    public class PreliminaryCheckLogicFlow : CombinedLogicFlow
    {
        public PreliminaryCheckLogicFlow(IDetectionAlgorithm preliminaryIsMatchCheckAlgorithm, IDetectionAlgorithm preliminaryIsStillMatchCheckAlgorithm, IDetectionAlgorithm targetAlgorithm)
            : base(0, 1, 0, 0, new IsMatchPreliminaryCheckLogicFlow(preliminaryIsMatchCheckAlgorithm, targetAlgorithm), new IsStillMatchPreliminaryCheckLogicFlow(preliminaryIsStillMatchCheckAlgorithm, targetAlgorithm))
        {
        }

        public PreliminaryCheckLogicFlow(IDetectionAlgorithm preliminaryCheckAlgorithm, IDetectionAlgorithm targetAlgorithm)
            : this(preliminaryCheckAlgorithm, preliminaryCheckAlgorithm, targetAlgorithm)
        {
        }
    }
}
