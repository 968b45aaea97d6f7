namespace IxvaNix.Common.Geofencing.Flows
{
    public class IsMatchPreliminaryCheckLogicFlow : CombinedLogicFlow
    {
        /// <summary>
        /// Index 0 (check AND target) answers IsMatch, range and position; index 1 (target alone)
        /// answers IsStillMatch.
        /// </summary>
        public IsMatchPreliminaryCheckLogicFlow(IDetectionAlgorithm preliminaryCheckAlgorithm, IDetectionAlgorithm targetAlgorithm)
            : base(0, 1, 0, 0, new AndLogicFlow(preliminaryCheckAlgorithm, targetAlgorithm), targetAlgorithm)
        {
        }
    }
}
