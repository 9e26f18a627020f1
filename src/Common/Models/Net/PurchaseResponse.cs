/*
 * Serializable reply that carries only whether a purchase succeeded.
 */
using System;

namespace Common.Models.Net
{
    [Serializable]
    public class PurchaseResponse
    {
        public bool success;
    }
}
