/*
 * Event arguments reporting whether an operation succeeded, along with a string payload; both are
 * fixed at construction.
 */
using System;
using Newtonsoft.Json;

namespace ZalroDex
{
    public class StatusEventParam : EventArgs
    {
        public StatusEventParam(bool success, string data)
        {
            Success = success;
            Data = data;
        }

        public bool Success { get; }
        public string Data { get; }
    }
}
