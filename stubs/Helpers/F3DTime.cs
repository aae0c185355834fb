// Stand-in for FORGE3D's F3DTime timer script: AddTimer calls back every `rate` seconds of frame time, `ticks` times
// (0 or less: until EngineHost.Reset).
using System;
using UnityEngine;

public class F3DTime
{
    public static readonly F3DTime time = new F3DTime();

    public void AddTimer(float rate, int ticks, Action callBack)
    {
        EngineHost.Delay(rate, () =>
        {
            if (ticks != 1) AddTimer(rate, ticks - 1, callBack);
            callBack();
        });
    }
}
