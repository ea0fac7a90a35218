// Does the Unity host's part for the Motion script: makes the chair object and the component,
// calls Start() once and Update() every frame (50 per second) by name, as Unity does, and prints the
// chair's rotation and position whenever they change. Motion listens on UDP port 64; Ctrl+C ends.
using System;
using System.Reflection;
using System.Threading;
using UnityEngine;

class Program
{
    static void Main()
    {
        var chair = new GameObject();
        var motion = new Motion { chair = chair };
        MethodInfo start = typeof(Motion).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic);
        MethodInfo update = typeof(Motion).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        start.Invoke(motion, null);
        Console.WriteLine("Motion started, listening on UDP 64");
        string last = null;
        while (true)
        {
            update.Invoke(motion, null);
            Vector3 r = chair.transform.eulerAngles, p = chair.transform.position;
            string now = $"rotation ({r.x}, {r.y}, {r.z})  position ({p.x}, {p.y}, {p.z})";
            if (now != last) Console.WriteLine(now);
            last = now;
            Thread.Sleep(20);
        }
    }
}
