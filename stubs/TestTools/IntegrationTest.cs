// Stand-in for Unity Test Tools' IntegrationTest: the attribute marks a scene test; Pass/Fail write a log line.
using System;

public static class IntegrationTest
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DynamicTestAttribute : Attribute
    {
        public DynamicTestAttribute(string sceneName) { }
    }

    public static void Pass() { UnityEngine.Debug.Log("[IntegrationTest] Pass"); }

    public static void Fail(string reason) { UnityEngine.Debug.Log("[IntegrationTest] Fail: " + reason); }
}
