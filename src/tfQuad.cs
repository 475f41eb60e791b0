/*
 * Holds a position and a scale, and each constructed instance appends itself to the shared static
 * quads list.
 */
using UnityEngine;
using System.Collections.Generic;


public class tfQuad
{
    public static List<tfQuad> quads = new List<tfQuad>();
    public Vector3 pos;
    public float scale = 1;

    public tfQuad(float x, float y, float z)
    {
        pos = new Vector3(x, y, z);
        quads.Add(this);
    }
}
