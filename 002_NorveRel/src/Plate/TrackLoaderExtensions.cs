/*
 * Lets an ITrackLoader reject, by throwing, a TrackInfo whose TrackId NumId reports as null or
 * invalid.
 */
using Qualara.Db;
using NorveRel.CommonModels;
using System;

namespace NorveRel.Plate
{
    public static class TrackLoaderExtensions
    {
        public static void ValidateTrackId(this ITrackLoader trackLoader, TrackInfo trackInfo)
        {
            // trackInfo itself must be non-null here, and the exception thrown names trackInfo as
            // its parameter.
            if(NumId.IsNullOrInvalid(trackInfo.TrackId))
            {
                throw new ArgumentNullException(nameof(trackInfo), "trackInfo.TrackId is null or invalid");
            }
        }
    }
}
