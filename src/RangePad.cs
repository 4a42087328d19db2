/*
 * Draws a flat ring on the XZ plane between two radii and shows or hides its GameObject. Show
 * stores the radii, calls GenerateMesh when init is false, activates the object and can schedule
 * HideTimeout to deactivate it. GenerateMesh rebuilds the MeshFilter's shared mesh in place and
 * creates one if it is missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RangePad : MonoBehaviour
{
    public MeshFilter meshFilter;

    private float radius0;
    private float radius1;
    private int segments;

    bool init;

    public void Show(float minRadius, float maxRadius, float timeout = 0f)
    {
        if (init)
        {
            // If either radius changes, init is cleared so the mesh is rebuilt at the new size.
            if (radius0 != minRadius || radius1 != maxRadius)
            {
                init = false;
            }
        }

        radius0 = minRadius;
        radius1 = maxRadius;
        segments = 25;

        if (!init)
        {
            GenerateMesh();
        }

        gameObject.SetActive(true);

        if (timeout > 0f)
        {
            // Each call with a positive timeout starts its own coroutine, and any of them can hide
            // the object.
            StartCoroutine(HideTimeout(timeout));
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    IEnumerator HideTimeout(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        Hide();
    }

    public void GenerateMesh()
    {
        if (meshFilter.sharedMesh == null)
        {
            meshFilter.sharedMesh = new Mesh();
        }

        Mesh mesh = meshFilter.sharedMesh;
        mesh.Clear();

        // Each segment adds an inner vertex at an even index and an outer vertex at the next odd
        // index.
        int numVertices = segments * 2;

        Vector3[] vertices = new Vector3[numVertices];
        Vector3[] normals = new Vector3[numVertices];
        Vector2[] uv = new Vector2[numVertices];
        int[] triangles = new int[numVertices * 3];

        int vc = 0;
        int tc = 0;
        int vi = 0;
        // Outer UVs lie on a circle of radius 0.5 around the texture centre, and inner UVs are
        // scaled down by radius0/radius1. For example, radii 2 and 4 give 0.25.
        float ratio = 0.5f * (radius0 / radius1);
        Vector2 offset = new Vector2(0.5f, 0.5f);

        for (int i = 0; i < segments; i++)
        {
            // With 25 segments, each step is about 14.4 degrees, and angle 0 points along +Z.
            float angle = (float)(i) / (float)(segments) * Mathf.PI * 2;
            Vector3 axis = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));

            Vector2 toUV1 = new Vector2(axis.x * 0.5f, axis.z * 0.5f);
            Vector2 toUV0 = new Vector2(axis.x * ratio, axis.z * ratio);

            // inner vertex
            vertices[vi] = new Vector3(axis.x * radius0, 0, axis.z * radius0);
            normals[vi] = Vector3.up;
            uv[vi] = offset + toUV0;

            // outer vertex
            vertices[vi + 1] = new Vector3(axis.x * radius1, 0, axis.z * radius1);
            normals[vi + 1] = Vector3.up;
            uv[vi + 1] = offset + toUV1;

            vi += 2;

            // triangles
            triangles[tc] = vc;
            // These six indices form two triangles that join this inner/outer pair to the next
            // pair.
            triangles[tc + 1] = vc + 1;
            triangles[tc + 2] = vc + 3;
            triangles[tc + 3] = vc + 2;
            triangles[tc + 4] = vc;
            triangles[tc + 5] = vc + 3;

            // wrap around last tri
            if (i == (segments - 1))
            {
                // The last segment has no next pair, so it links back to vertices 0 and 1 to close
                // the ring.
                triangles[tc + 2] = 1;
                triangles[tc + 3] = 0;
                triangles[tc + 5] = 1;
            }

            vc += 2;
            tc += 6;
        }

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uv;
        mesh.triangles = triangles;

        mesh.RecalculateBounds();
        mesh.Optimize();
    }
}
