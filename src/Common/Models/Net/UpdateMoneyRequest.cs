/*
 * Serializable payload holding a bitcoin total and an amount to add.
 */
using System;

namespace Common.Models.Net
{
    [Serializable]
    public class UpdateMoneyRequest
    {
        public double countBitcoins;
        public double addBitcoins;
    }
}
