namespace IxvaNix.Common.Geofencing.Flows
{
    public class IsMatchPreliminaryCheckLogicFlow : CombinedLogicFlow
    {
        /// <summary>
        /// Index 0 (check AND target) answers IsMatch; index 1 (target alone)
        /// answers IsStillMatch, range and position.
        /// </summary>
        public IsMatchPreliminaryCheckLogicFlow(IDetectionAlgorithm preliminaryCheckAlgorithm, IDetectionAlgorithm targetAlgorithm)
            : base(0, 1, 1, 1, new AndLogicFlow(preliminaryCheckAlgorithm, targetAlgorithm), targetAlgorithm)
        {
        }
    }
}
