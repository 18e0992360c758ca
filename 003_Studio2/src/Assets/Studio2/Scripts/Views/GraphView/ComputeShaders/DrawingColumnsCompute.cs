/*
 * Paints a per-column graph into a RenderTexture with a compute shader, where each pixel column
 * gets a color, a height and a key flag. PaintColumnTexture checks the inputs and packs the three
 * arrays into Column structs. It then uploads them to a ComputeBuffer and dispatches the CSMain
 * kernel, passing the default and key colors, the fill flag and the zero level as shader
 * parameters. The buffer exists only for the length of one call.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Studio2.Scripts.Views.GraphView.ComputeShaders
{
    /// <summary>
    /// Asset that holds the compute shader; the shader field must be assigned before
    /// PaintColumnTexture is called.
    /// </summary>
    [CreateAssetMenu(fileName = "ComputeColumnDrawTexture", menuName = "Studio/Compute/Column Draw Texture", order = 100)]
    public class DrawingColumnsCompute : ScriptableObject
    {
        public ComputeShader shader;

        public void PaintColumnTexture(RenderTexture tex, Color[] colors, float[] heights, bool[] keys, Color defaultColor, Color keyColor, bool fill, int padding, float zero)
        {
            ValidateInput(tex, colors, heights, defaultColor);
            Column[] columns = PrepareColumns(colors, heights, keys);
            ApplyColumnsToTexture(tex, columns, defaultColor, keyColor, fill, padding, zero);
        }

        /// <summary>
        /// keys is not checked here, yet PrepareColumns reads keys[i] for every column, so keys
        /// must be at least as long as colors or an IndexOutOfRangeException follows.
        /// </summary>
        private void ValidateInput(RenderTexture tex, Color[] colors, float[] heights, Color defaultColor)
        {
            if (tex.enableRandomWrite == false)
            {
                throw new UnityException("RenderTexture must have enableRandomWrite set to true");
            }

            if (colors.Length != heights.Length)
            {
                throw new UnityException("Colors and heights need to have the same size");
            }

            // One entry per pixel column: a 512-wide texture needs exactly 512 colors and 512
            // heights.
            if (colors.Length != tex.width)
            {
                throw new UnityException("Colors length and texture width need to be the same size");
            }
        }

        private Column[] PrepareColumns(Color[] colors, float[] heights, bool[] keys)
        {
            Column[] columns = new Column[colors.Length];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i].color = colors[i];
                columns[i].height = heights[i];
                ref Column current = ref columns[i];
                // The flag is stored as an int, 1 for a key and 0 otherwise, matching the int
                // field that the buffer stride counts.
                current.hasKey = keys[i] ? 1 : 0;
            }

            return columns;
        }

        private void ApplyColumnsToTexture(RenderTexture tex, Column[] columns, Color defaultColor, Color keyColor, bool fill, int padding, float zero)
        {
            int kernelHandle = shader.FindKernel("CSMain");

            shader.SetTexture(kernelHandle, "Result", tex);
            
            // The stride is Marshal.SizeOf(Column): four Color floats, one float and one int,
            // which is 24 bytes per element.
            ComputeBuffer columnBuffer = new ComputeBuffer(columns.Length, Marshal.SizeOf(typeof(Column)));
            columnBuffer.SetData(columns);

            shader.SetBuffer(kernelHandle, "Columns", columnBuffer);
            
            shader.SetVector("DefaultColor", defaultColor);
            shader.SetVector("KeyColor", keyColor);
            shader.SetBool("Fill", fill);
            shader.SetFloat("zero", zero);
            shader.SetInt("Panning", padding);
            
            // Width is split into groups of 15 and every row gets its own group, so a 300x120
            // texture dispatches 20 x 120 groups.
            int threadGroupsX = tex.width / 15;
            int threadGroupsY = tex.height / 1;
            shader.Dispatch(kernelHandle, threadGroupsX, threadGroupsY, 1);
            // The buffer is created and released on every call, so nothing stays allocated between
            // paints.
            columnBuffer.Release();
            columnBuffer.Dispose();
        }
        
        /// <summary>
        /// Field order and types must match the shader's Columns element, because SetData copies
        /// the structs as raw bytes.
        /// </summary>
        struct Column {
            public Color color;
            public float height;
            public int hasKey;
        }
    }
}
