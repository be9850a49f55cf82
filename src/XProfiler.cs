/*
 * BeginSample and EndSample have empty bodies, so calls to them record nothing.
 */
using UnityEngine;

public class XProfiler : MonoBehaviour
{
    public XProfiler()
    {
    }

    public static void BeginSample(string name)
    {
    }

    public static void EndSample()
    {
    }
}
