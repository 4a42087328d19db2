using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a UI graphic's vertices from vertex1 to vertex2 along gradientDir (vertex1 at the top or
/// left). Global spreads the gradient over the whole mesh; Local repeats it over every quad of four
/// vertices, such as each letter of a Text.
/// </summary>
public class Gradient : BaseMeshEffect
{
    public GradientMode gradientMode = GradientMode.Global;
    public GradientDir gradientDir = GradientDir.Vertical;
    public Color vertex1 = Color.white;
    public Color vertex2 = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        int count = vh.currentVertCount;
        int span = gradientMode == GradientMode.Global ? count : 4;
        UIVertex vertex = new UIVertex();

        for (int start = 0; start < count; start += span)
        {
            int end = Mathf.Min(start + span, count);
            float min = float.MaxValue;
            float max = float.MinValue;

            for (int i = start; i < end; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                min = Mathf.Min(min, Position(vertex.position));
                max = Mathf.Max(max, Position(vertex.position));
            }

            for (int i = start; i < end; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);
                float t = max > min ? (Position(vertex.position) - min) / (max - min) : 1f;
                vertex.color = Color.Lerp(vertex2, vertex1, t);
                vh.SetUIVertex(vertex, i);
            }
        }
    }

    /// <summary>
    /// How far along the gradient a point lies: larger is nearer vertex1.
    /// </summary>
    float Position(Vector3 position)
    {
        switch (gradientDir)
        {
            case GradientDir.Horizontal:
                return -position.x;
            case GradientDir.DiagonalLeftToRight:
                return position.y - position.x;
            case GradientDir.DiagonalRightToLeft:
                return position.y + position.x;
            default:
                return position.y;
        }
    }
}
