/*
 * Finds the core interval of a connector set's from-coordinates and of its to-coordinates, then
 * decides whether the two sides run in opposite directions. Connectors inside both cores are
 * walked in list order, and each step adds the sign of its change on each side. Inverted is set
 * when the two sums fall on different sides of zero. If either core is invalid, Inverted stays
 * false.
 */
using System;
using System.Linq;
using Qualara.Common;
using Qualara.Statistics;

namespace NorveRel.MultiMap
{
    public struct BalancedAnchors
    {
        public readonly ConnectorCore From;
        public readonly ConnectorCore To;
        public readonly bool Inverted;
        
        public BalancedAnchors(ConnectorSet set)
        {
            From = new ConnectorCore(
                set.Connectors.Select(c => c.FromCoordUnits), 
                set.Connectors.Count);
            To = new ConnectorCore(
                set.Connectors.Select(c => c.ToCoordUnits), 
                set.Connectors.Count);

            if (From.IsValid && To.IsValid)
            {
                int score = 0;
                int revScore = 0;
                
                double lastL = 0;
                double lastR = 0;
                var firstPair = true;

                foreach (var connector in set.Connectors)
                {
                    if (!From.CoreInterval.Contains(connector.FromCoordUnits)
                        || !To.CoreInterval.Contains(connector.ToCoordUnits))
                        continue;
                    
                    if (firstPair)
                    {
                        firstPair = false;
                    }
                    else
                    {
                        score += Math.Sign(connector.FromCoordUnits - lastL);
                        revScore += Math.Sign(connector.ToCoordUnits - lastR);
                    }

                    lastL = connector.FromCoordUnits;
                    lastR = connector.ToCoordUnits;
                }

                // Zero counts as non-negative. For example, from-steps +1,+1,-1 give score 1 and
                // to-steps -1,-1,+1 give revScore -1, so Inverted is true.
                Inverted = !((score >= 0) == (revScore >= 0));
            }
            else Inverted = false;
        }
    }
}
