/*
 * Plain data describing an award as a list of parts, each with a type, an id and a count. There is
 * no logic beyond construction.
 */
using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class AwardPart
    {
        public AwardPart()
        {

        }

        public AwardType Type
        {
            get;
            set;
        }

        public int AwardId
        {
            get;
            set;
        }

        public int AwardCount
        {
            get;
            set;
        }
    }

    public class Award
    {
        public Award()
        {
            // Starting with an empty list lets callers add parts without a null check.
            Parts = new List<AwardPart>();
        }

        public List<AwardPart> Parts
        {
            get;
            set;
        }
    }
}
