/*
 * Serializes the custom content types into the built content files. Each Write must write its
 * values in exactly the order its named reader reads them back, or loading fails or gives wrong
 * values. GetRuntimeReader ties each writer to its reader by assembly-qualified name.
 */
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using RacerCustomPipelineRuntime;

namespace RacerCustomPipeline
{
    /// <summary>
    /// Writes a sprite sheet in the order SpriteSheet(ContentReader) reads it
    /// </summary>
    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            output.WriteObject(value.Texture);
            // The list is written as a Rectangle array.
            output.WriteObject(value.SpriteRectangles.ToArray());
            output.WriteObject(value.SpriteNames);
            output.WriteObject(value.Type);
        }

        /// <summary>
        /// The build type SpriteSheetContent is not the loaded type, so the runtime type is named
        /// as SpriteSheet.
        /// </summary>
        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return typeof(SpriteSheet).AssemblyQualifiedName;
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(SpriteSheetReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a background in the order BackgroundReader reads it
    /// </summary>
    [ContentTypeWriter]
    public class BackgroundWriter : ContentTypeWriter<Background>
    {
        /// <summary>
        /// The type written here is the type loaded, so this writer names no separate runtime type,
        /// unlike the sprite sheet writer.
        /// </summary>
        protected override void Write(ContentWriter output, Background value)
        {
            output.WriteObject(value.BackTextureName);
            output.WriteObject(value.BackTexturePosition);
            output.WriteObject(value.BackScrollSpeed);
            output.WriteObject(value.BackScrollType);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(BackgroundReader).AssemblyQualifiedName;
        }
    }

    /// <summary>
    /// Writes a background layer in the order BackgroundLayerInformationReader reads it
    /// </summary>
    [ContentTypeWriter]
    public class BackgroundLayerInformationWriter : ContentTypeWriter<Background.LayerInformation>
    {
        /// <summary>
        /// Writes the layer's fields in order; a new field has to go in at the same place in
        /// BackgroundLayerInformationReader.
        /// </summary>
        protected override void Write(ContentWriter output, Background.LayerInformation value)
        {
            output.WriteObject(value.m_textureName);
            output.WriteObject(value.m_position);
            output.WriteObject(value.m_repeatNumber);
            output.WriteObject(value.m_repeatSpacing);
            output.WriteObject(value.m_autoScroll);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return typeof(BackgroundLayerInformationReader).AssemblyQualifiedName;
        }
    }
}
