/*
 * Text rendering enums: render flags, masking types and offset modes, distance-transform progress,
 * vertex order and texture mapping.
 */
namespace TMPro
{
    /// <summary>
    /// Render is 0xFF, with all eight low bits set.
    /// </summary>
    public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF };
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2};
	public enum Compute_DistanceTransform_EventTypes { Processing, Completed };

  

    public enum MaskingOffsetMode { Percentage, Pixel};

    public enum VertexSortingOrder { Normal = 0, Reverse = 1};

    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 };

}
