/*
 * Serializable score payload holding a count of days, as Level.countDays computes.
 */
using System;

namespace Common.Models.Net
{
    [Serializable]
    public class SubmitScoreRequest
    {
        public int countDays;
    }
}
