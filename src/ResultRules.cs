using System;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.AscentBase.Domain
{
    #region Using Directives

    using Brimerel.MIP.Platform.Domain;

    #endregion Using Directives

    /// <summary>
    /// This class handles the business layer with regard to reader results
    /// </summary>
    public class ResultRules : ReaderResultRules
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ResultRules class.
        /// </summary>
        /// <param name="session">The current Session object</param>
        public ResultRules(Session session)
            : base(session)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Looks up the per-point count and spacing for the given plate and step; the result
        /// reports whether the values were found.
        /// </summary>
        public override bool GetPointCountAndDistance(Guid plateId, Guid stepId, out uint wellDiameterPointCount, out uint pointDistance)
        {
            return Helpers.GetPointCountAndDistance(CurrentSession, plateId, stepId, out wellDiameterPointCount, out pointDistance);
        }

        /// <summary>
        /// Maps a grid coordinate (x, y) onto a well point; the trailing false is passed through
        /// unchanged to the transformation.
        /// </summary>
        public override bool GetWellGridPoint(uint wellDiameterPointCount, uint pointDistance, int x, int y, out uint wpX, out uint wpY)
        {
            return MultipointDistanceCalculator.TransformCoordinates(wellDiameterPointCount, pointDistance, x, y, out wpX, out wpY, false);
        }
    }
}
