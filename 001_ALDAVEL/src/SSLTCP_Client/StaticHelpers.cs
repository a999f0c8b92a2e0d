/*
 * Maps each top-level property of a JSON object to the runtime type of its deserialized value, and
 * reports errors on the console as "Class.Method" followed by the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Net.Sockets;

namespace ALDAVEL.SSLTCP_Client
{
    static class StaticHelpers 
    {
        public static Dictionary<string, Type> GetJSONPropertyNames(JObject item)
        {
            Dictionary<string, Type> _props = new Dictionary<string, Type>();
            var serializer = new JsonSerializer();
            // Newtonsoft gives untyped values their default types: the number 5 becomes Int64, a
            // nested object becomes JObject and an array becomes JArray.
            var values = serializer.Deserialize<Dictionary<string, object>>(item.CreateReader());
            foreach (string key in values.Keys)
            {
                try
                {
                    if (values[key] == null)
                    {
                        // A null value has no runtime type; its key is skipped and the scan goes on.
                        continue;
                    }
                    Type t = values[key].GetType();
                    _props.Add(key, t);
                }
                catch (Exception e)
                {
                    // A failure on one key is logged and the loop moves on to the next key.
                    LogError(MethodInfo.GetCurrentMethod(), e);
                }
            }
            return _props;
        }
        public static void LogError(MethodBase Method, Exception e)
        {
            MethodBase m = Method;
            string methodName = m.Name;
            // ReflectedType names the class the method was obtained through.
            string className = m.ReflectedType.Name;
            string TheMethod = className + "." + methodName;
            Console.WriteLine("Error in :" + TheMethod + "\nMessage:\n" + e.Message);
        }
    }
}
