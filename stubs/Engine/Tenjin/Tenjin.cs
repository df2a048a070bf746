/* Stands in for the Tenjin attribution SDK: getInstance hands out one client per API key, and each
 * call on it prints one line. */
using System.Collections.Generic;
using UnityEngine;

public static class Tenjin
{
    private static readonly Dictionary<string, BaseTenjin> instances = new Dictionary<string, BaseTenjin>();

    public static BaseTenjin getInstance(string apiKey)
    {
        BaseTenjin instance;
        if (!instances.TryGetValue(apiKey, out instance)) instances[apiKey] = instance = new BaseTenjin();
        return instance;
    }
}

/// <summary>
/// Each call only writes a log line, while the real Tenjin client sends it to Tenjin's servers.
/// </summary>
public class BaseTenjin
{
    public void OptInParams(List<string> parameters) { Debug.Log("[Tenjin] opt-in " + string.Join(",", parameters)); }
    public void Connect() { Debug.Log("[Tenjin] connect"); }
    public void SendEvent(string eventName) { Debug.Log("[Tenjin] event " + eventName); }
    public void SendEvent(string eventName, string eventValue) { Debug.Log("[Tenjin] event " + eventName + " " + eventValue); }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Debug.Log("[Tenjin] transaction " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode + (transactionId == null ? "" : " id=" + transactionId));
    }
}
