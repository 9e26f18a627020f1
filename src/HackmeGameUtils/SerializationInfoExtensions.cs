/*
 * Reads a typed value from SerializationInfo without throwing.
 */
using System;
using System.Runtime.Serialization;

namespace HackmeGameUtils
{
    public static class SerializationInfoExtensions
    {
        public static bool TryGetValue<T>(this SerializationInfo serializationInfo, string name, out T value)
        {
            try
            {
                value = (T) serializationInfo.GetValue(name, typeof (T));
                return true;
            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }
    }
}
