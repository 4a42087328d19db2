/*
 * Draws a four-direction outline behind UI text and shrinks it when Text best fit has picked a
 * smaller font. ModifyMesh reads the mesh's vertices and applies four shadow passes offset
 * diagonally. It then writes the combined list back into the mesh.
 */
namespace UnityEngine.UI.Extensions
{
	[AddComponentMenu("UI/Effects/Extensions/BestFit Outline")]
    public class BestFitOutline : Shadow
    {
        protected BestFitOutline()
        { }

        public override void ModifyMesh(Mesh mesh)
        {
            if (!IsActive())
                return;

            var output = new System.Collections.Generic.List<UIVertex>();
            using (var helper = new VertexHelper(mesh))
            {
                helper.GetUIVertexStream(output);
            }
            
            // get Text component for FontSize usage
            Text myText = GetComponent<Text>();

            // when best fit is active, scale the outline by the font size used for best fit relative to the maximum size
            float fontScale = 1.0f;
            if(myText && myText.resizeTextForBestFit){
              // This is the ratio of the chosen best-fit size to one less than the maximum; with a
              // maximum of 20, a used size of 19 gives 1 and 10 gives about 0.53. Without a Text
              // component the scale stays 1.
              fontScale = (float)myText.cachedTextGenerator.fontSizeUsedForBestFit / (float)(myText.resizeTextMaxSize - 1);
            }
                
            int start = 0;
            int end = output.Count;

            ApplyShadowZeroAlloc(output, effectColor, start, output.Count, effectDistance.x * fontScale, effectDistance.y * fontScale);
            // Start moves to the count recorded before the previous pass, so each pass works on
            // the vertices that pass appended rather than on the earlier blocks.
            start = end;
            end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor,  start, output.Count, effectDistance.x * fontScale,  -effectDistance.y * fontScale);
            start = end;
            end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor,  start, output.Count, -effectDistance.x * fontScale,  effectDistance.y * fontScale);
            start = end;
            end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor,  start, output.Count, -effectDistance.x * fontScale,  -effectDistance.y * fontScale);

            using (var helper = new VertexHelper())
            {
                // The list is a triangle stream, so it is re-added as triangles before the mesh is
                // filled.
                helper.AddUIVertexTriangleStream(output);
                helper.FillMesh(mesh);
            }

        }
    }
}
