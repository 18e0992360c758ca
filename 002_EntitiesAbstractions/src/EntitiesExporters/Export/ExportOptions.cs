/*
 * A settings object whose property defaults form the default export: an FBX file, binary and 2020
 * version, at 30 fps, with the body skeleton and face, and with only positions if CSV is chosen.
 * ExportOptionsHelper.AreDefaultOptions compares JSON of an instance against a fresh one, so
 * changing any initializer here changes what counts as default.
 */
using Entities.Helper;
using EntitiesExporters.FbxSdkWrapper;

namespace EntitiesExporters.Export {
    /// <summary>What an export writes and how.</summary>
    public class ExportOptions {
        public ExportFormats Format { get; set; } = ExportFormats.FBX;
        public ExportOptionsPreset SkeletonPreset { get; set; } = ExportOptionsPreset.Default;
        public ExportSkeletonTarget SkeletonTarget { get; set; } = ExportSkeletonTarget.NewtonSkeleton;
        public ExportSkeletonNamingSet NamingSet { get; set; } = ExportSkeletonNamingSet.Newton;
        public ExportSkeletonPose ReferencePose { get; set; } = ExportSkeletonPose.Scene;
        public ExportSkeletonPose RestPose { get; set; } = ExportSkeletonPose.Scene;
        public FbxFileFormat FbxFileFormat { get; set; } = FbxFileFormat.Binary;
        /// <summary>
        /// FbxWriter casts this value to int and passes it to the exporter's Initialize.
        /// </summary>
        public FbxFileVersion FbxFileVersion { get; set; } = FbxFileVersion.FBX_2020;
        /// <summary>
        /// Samples per second; the writers place frame n at StartTime + n / rate.
        /// </summary>
        public double Framerate { get; set; } = 30d;
        public ExportRootNodeNaming RootNodeNaming { get; set; } = ExportRootNodeNaming.ActorName;

        public bool ExportBodySkeleton { get; set; } = true;
        public bool ExportTrackers { get; set; }
        public bool ExportFace { get; set; } = true;
        public bool ExportMesh { get; set; }
        public bool EmbedTextures { get; set; }

        public bool StartAnimationAtTimeZero { get; set; } = true;
        public bool ExportInbetweenShapes { get; set; }
        public bool UseConstKeyReducer { get; set; }
        public bool SkipActorSecondRootBone { get; set; }
        public bool ExportReferencePose { get; set; }
        public bool ExtractRootMotion { get; set; }
        public bool AlwaysExportMeshAsSceneRoot { get; set; }
        public bool ExportAsSeparateFiles { get; set; }
        public bool OverrideExistingFiles { get; set; }
        public bool UseAimForThumb { get; set; }

        /// <summary>
        /// Each CSV flag that is on adds three columns per joint in CsvWriter; only position is on
        /// by default.
        /// </summary>
        public bool CSVPosition { get; set; } = true;
        public bool CSVVelocity { get; set; }
        public bool CSVAcceleration { get; set; }
        public bool CSVAngularVelocity { get; set; }
        public bool CSVAngularAcceleration { get; set; }

        /// <summary>Exports take every actor and character in the clip, hidden or not.</summary>
        public ExposedEntityOptions ToExposedEntityOptions() => new ExposedEntityOptions { IncludeLiveInputOnly = false, IncludeVisibleOnly = false };
    }
}
