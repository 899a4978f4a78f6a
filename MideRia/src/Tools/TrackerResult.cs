/*
 * Carries a result as three public, settable fields: a short status code, a message string and a
 * TrackerExcptionType value.
 */
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;

namespace MideRia.Tools
{
    public class TrackerResult
    {
        public short StatusCode;
        public String Message;
        public TrackerExcptionType ExcptionType;
    }
}
