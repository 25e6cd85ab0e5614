/*
 * Builds and configures the layer tree for array tomography: sample array groups with a nested
 * section group, section annotation layers, tile set array groups, and tile sets placed inside
 * sections, either created fresh or copied from another section. Each new layer is tagged with its
 * array tomography type or section data through the data service, given the plugin guid and a
 * fixed permission set, and registered with the clean-up or naming service. Tile sets take their
 * section's index as their name suffix and plane indices, and are recorded in that section's
 * parameters. A copied tile set gets a position and scan rotation derived from the source
 * section's geometry, so its offset and angle relative to the target section match those it had in
 * the source section. Events are raised as groups and tile sets are created, and the tile array
 * group and preview group methods rely on the helper's current sample array group being set.
 */
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services
{
    /// <summary>
    /// Layer creation services that is used by the Array Tomography plugin.
    /// </summary>
    public class ArrayTomoLayerCreationService : IArrayTomoLayerCreationService
    {
        #region Events

        /// <summary>
        /// Event to notify when a ILayerGroup is being created for a Section Array.
        /// </summary>
        public event EventHandler<ILayerGroup> SectionGroupCreated;
        /// <summary>
        /// Event to notify when a ILayerGroup is being created for a Sample Array.
        /// </summary>
        public event EventHandler<ILayerGroup> SampleGroupCreated;
        /// <summary>
        /// Event to notify when a ATTilesetCreatedEventArgs is being created for an ILayerGroup.
        /// </summary>
        public event EventHandler<ATTileSetCreatedEventArgs> ArrayTomoTileSetCreated;
        #endregion

        #region Fields

        /// <summary>
        /// Collaborators supplied by the constructor: data and naming services, a helper for
        /// section lookup and locking, clean-up registration, and the layer and tile layer
        /// factories.
        /// </summary>
        private readonly IArrayTomoDataService arrayTomoDataService;
        private readonly IArrayTomoLayerHelper arrayTomoLayerHelper;
        private readonly IArrayTomoLayerNameService arrayTomoLayerNameService;
        private readonly IArrayTomoCleanUpService arrayTomoCleanUpService;
        private readonly ILayersManagerService layersManagerService;
        private readonly ITileLayerCreationService tileLayerCreationService;

        /// <summary>
        /// Joins the default tile set array name to its three-digit number in
        /// FindCorrectTileSetArrayGroupName.
        /// </summary>
        private const char TileSetArrayIndexDelimiter = ' ';
        /// <summary>
        /// Joins a tile set array group's name to the four-digit section index in tile set names;
        /// GetIndexFromDisplayName splits on this character to read that index back.
        /// </summary>
        private const char TileSetIndexDelimiter = '-';

        #endregion

        /// <summary>
        /// constructor.
        /// </summary>
        public ArrayTomoLayerCreationService(IArrayTomoDataService arrayTomoDataService, IArrayTomoLayerHelper arrayTomoLayerHelper, IArrayTomoLayerNameService arrayTomoLayerNameService, IArrayTomoCleanUpService arrayTomoCleanUpService, ILayersManagerService layersManagerService, ITileLayerCreationService tileLayerCreationService)
        {
            this.arrayTomoDataService = arrayTomoDataService;
            this.arrayTomoLayerHelper = arrayTomoLayerHelper;
            this.arrayTomoLayerNameService = arrayTomoLayerNameService;
            this.arrayTomoCleanUpService = arrayTomoCleanUpService;
            this.layersManagerService = layersManagerService;
            this.tileLayerCreationService = tileLayerCreationService;
        }

        /// <summary>
        /// Creates an ILayerGroup that represents a TileSetArray, ensures that it gets proper parameters, and sets up clean-up for it.
        /// A TileSetArray is an array of TileSets that are each associated with a Section Layer.
        /// </summary>
        public ILayerGroup CreateTileArrayGroup(ILayerGroup sampleArrayGroup)
        {
            // The group is created under the given sample array group, with a name numbered from
            // the current sample array's layer count, and is set up by LayerGroupCreationCallback.
            return layersManagerService.CreateLayerGroup(FindCorrectTileSetArrayGroupName(), sampleArrayGroup, false, LayerGroupCreationCallback);
        }

        /// <summary>
        /// A callback for setting up an ILayerGroup that will represent a TileSetArray/
        /// </summary>
        private void LayerGroupCreationCallback(ILayerGroup tilesetArrayGroup)
        {
            // Marks the group as a tile set array group, creating its parameters if the new group
            // has none yet.
            arrayTomoDataService.GetOrCreateParameters(tilesetArrayGroup).ArrayTomoLayerType = ArrayTomoLayerType.TilesetArrayGroup;
            tilesetArrayGroup.PluginGuid = PluginGuidHolder.Guid;
            // Unlike tile sets and the sample array group, this group is given no Delete
            // permission.
            tilesetArrayGroup.Permissions = LayerPermission.Rename | LayerPermission.MoveTo | LayerPermission.CopyTo;

            arrayTomoLayerNameService.RegisterTileSetArrayForNamingChange(tilesetArrayGroup);
        }


        /// <summary>
        /// Creates a copy of an ITileLayer into a section.
        /// </summary>
        /// <param name="parentGroup">The parent TileSetArray the TileSet belongs to.</param>
        /// <param name="section">The section to copy the TileSet into.</param>
        /// <param name="tileLayerToCopy">The TileSet to copy.</param>
        public ITileLayer CopyTileSetToSection(ILayerGroup parentGroup, IAnnotationLayer section, ITileLayer tileLayerToCopy)
        {
            // Computed from the source tile set before the copy exists; a null tileLayerToCopy
            // makes this call throw.
            Position newPosition = FindCorrectPositionOfTilesetInSection(section, tileLayerToCopy);
            // The copy is created with an empty name and keeps the source's plugin guid; its final
            // name is set after it is moved below.
            TileCopyParameters tileCopyParameters = new TileCopyParameters(string.Empty, parentGroup, newPosition, tileLayerToCopy.PluginGuid, AcquisitionParameterCopyOptions.Default);
            ITileLayer copiedTileLayer = tileLayerCreationService.CreateCopyOfTileLayer(tileCopyParameters, tileLayerToCopy);

            // A null copy is returned as is, with no setup, naming or registration.
            if (copiedTileLayer != null)
            {
                SetupTileLayer(copiedTileLayer, section);

                // Keeps the tile set's angle relative to its section. Example: source section at
                // 350°, source scan rotation 10°, so the offset is 10 − 350 = −340°; a target
                // section at 20° gives 20 − 340 = −320°, the same direction as 40°, which is again
                // 20° past the section.
                if (layersManagerService.GetTileLayerManager(copiedTileLayer).IsScanRotationSupported)
                {
                    IAnnotationLayer originalSection = arrayTomoLayerHelper.FindSectionThatHasTileLayer(tileLayerToCopy);
                    Angle rotationOffset = DetermineRotationOffset(originalSection.Rotation, new Angle(tileLayerToCopy.ScanRotation.Radians));
                    copiedTileLayer.ScanRotation = (section.Rotation + rotationOffset).ToPluginType();
                }

                SectionParameters sectionParams = arrayTomoDataService.GetParameters(section);
                // For section index 7 the name is the group's display name, '-', then 7 passed
                // through FillNumberWithZeros with width 4.
                string desiredTileLayerName = parentGroup.DisplayName + TileSetIndexDelimiter + arrayTomoLayerNameService.FillNumberWithZeros(sectionParams.SectionIndex, 4);
                // Runs while the copy still has its empty name; FindCorrectIndex skips the copy
                // itself, so only the siblings' trailing numbers are parsed.
                int tilelayerIndex = FindCorrectIndex(copiedTileLayer, parentGroup, sectionParams.SectionIndex);

                // Moving to the found index keeps tile sets in the group ordered by section index.
                layersManagerService.MoveLayer(copiedTileLayer, parentGroup, tilelayerIndex);
                copiedTileLayer.DisplayName = desiredTileLayerName;
                copiedTileLayer.DisableAutoStitching = tileLayerToCopy.DisableAutoStitching;
                // All three plane indices follow the section index, so the tile set's planes line
                // up with its section.
                copiedTileLayer.FirstPlaneIndex = sectionParams.SectionIndex;
                copiedTileLayer.DisplayPlaneIndex = sectionParams.SectionIndex;
                copiedTileLayer.ReferencePlaneIndex = sectionParams.SectionIndex;

                // Records the tile set and its group in the section's parameters so the section
                // knows which layers it holds.
                sectionParams.Layers.Add(new LayerData(copiedTileLayer.Guid, parentGroup.Guid));

                arrayTomoCleanUpService.RegisterTileSetCleanUp(copiedTileLayer);
            }

            return copiedTileLayer;
        }

        /// <summary>
        /// Creates a tileset in a given section.
        /// </summary>
        public ITileLayer CreateTilesetInSection(ILayerGroup parentGroup, IAnnotationLayer section, Position position,
            Length width, Length height, Angle rotation, ITileLayerManager tileLayerManager)
        {
            // The temporary name "firstTileSet" is replaced below once the section index is known.
            TileLayerCreationParameters creationParameters = new TileLayerCreationParameters("firstTileSet", parentGroup, position, width, height,
                rotation, tileLayerManager, null, "Tile Set", false);
            ITileLayer newTileLayer = tileLayerCreationService.CreateTileLayer(creationParameters);

            // A single-column tile set wider than requested has its tile width cut to the
            // requested width. Example: width 50 µm, total width 80 µm, one column, so TileHfw
            // becomes 50 µm.
            if (newTileLayer != null && newTileLayer.Columns == 1 && newTileLayer.TotalHfw.ToBaseType() > width)
            {
                newTileLayer.TileHfw = width.ToPluginType();
            }

            if (newTileLayer != null)
            {
                // Unlike the copy path, the new tile set is not moved by section order and stays
                // where the creation service placed it.
                SetupTileLayer(newTileLayer, section);

                SectionParameters sectionParams = arrayTomoDataService.GetParameters(section);
                string desiredTileLayerName = parentGroup.DisplayName;
                // Same naming scheme as for copied tile sets: group name, '-', and the section
                // index filled to four digits.
                newTileLayer.DisplayName = desiredTileLayerName + TileSetIndexDelimiter + arrayTomoLayerNameService.FillNumberWithZeros(sectionParams.SectionIndex, 4);
                newTileLayer.FirstPlaneIndex = sectionParams.SectionIndex;
                newTileLayer.DisplayPlaneIndex = sectionParams.SectionIndex;
                newTileLayer.ReferencePlaneIndex = sectionParams.SectionIndex;

                sectionParams.Layers.Add(new LayerData(newTileLayer.Guid, parentGroup.Guid));

                arrayTomoCleanUpService.RegisterTileSetCleanUp(newTileLayer);
            }

            return newTileLayer;
        }

        /// <summary>
        /// Creates a layer that represents a section.
        /// </summary>
        /// <param name="sectionGroup">The group that the section will be in.</param>
        /// <param name="position">The position of the section.</param>
        /// <param name="width">The width of the section.</param>
        /// <param name="height">The height of the section.</param>
        /// <param name="scanRotation">The scan rotation of the section.</param>
        /// <param name="stageRotation">The stage rotation of the section.</param>
        /// <param name="annotationManager">The annotation manager that will manage the section.</param>
        /// <returns>The section the created section.</returns>
        public IAnnotationLayer CreateSectionLayer(ILayerGroup sectionGroup, Position position, Length width, Length height, Angle scanRotation, Angle stageRotation, IAnnotationManager annotationManager)
        {

            // Adds the stage rotation to the given R: R 10° with stage rotation 5° gives 15°, and
            // a missing R gives 5°. X, Y, Z and the tilts pass through unchanged.
            position = new Position(position.X, position.Y, position.Z,
                position.R.HasValue ? position.R.Value + stageRotation : stageRotation, position.AT, position.BT);

            // "Section " is a provisional name; the indexed name is set once the layer's position
            // in the group is known.
            IAnnotationLayer sectionLayer = layersManagerService.CreateAnnotationLayer("Section ", sectionGroup, position, scanRotation, width, height, annotationManager, false, false, false, true);
            sectionLayer.FillOpacity = 0.1;
            sectionLayer.Color = arrayTomoLayerHelper.DefaultSectionColor;
            // Sections start unlocked; SetupTileLayer locks a section once a tile set inside it
            // has acquired tiles.
            arrayTomoLayerHelper.UnlockSection(sectionLayer);

            SectionParameters sectionParams = arrayTomoDataService.GetOrCreateParameters(sectionLayer);
            // The index is the 1-based position of the new layer in the section group: a layer at
            // list position 2 becomes section 3.
            sectionParams.SectionIndex = sectionGroup.Layers.IndexOf(sectionLayer) + 1;
            sectionParams.ArrayTomoLayerType = ArrayTomoLayerType.Section;
            sectionLayer.DisplayName = arrayTomoLayerNameService.GenerateSectionName(sectionParams.SectionIndex);

            arrayTomoCleanUpService.RegisterSectionCleanup(sectionLayer);

            // Section labels are drawn at size 25 in bold through the layer's font format.
            IFontFormatLayer fontFormatLayer = sectionLayer as IFontFormatLayer;
            fontFormatLayer.FontFormat.FontSize = 25;
            fontFormatLayer.FontFormat.BoldText = true;

            return sectionLayer;
        }

        /// <summary>
        /// Creates a new sample array.
        /// </summary>
        public ILayerGroup CreateNewSampleArrayGroup()
        {
            // Created without a parent, so the sample array group sits at the root of the layer
            // tree.
            ILayerGroup newSampleArrayGroup = layersManagerService.CreateLayerGroup(arrayTomoLayerNameService.DefaultSampleArrayName);
            newSampleArrayGroup.IsExpanded = true;
            arrayTomoDataService.GetOrCreateParameters(newSampleArrayGroup).ArrayTomoLayerType = ArrayTomoLayerType.SampleArrayGroup;
            newSampleArrayGroup.PluginGuid = PluginGuidHolder.Guid;
            newSampleArrayGroup.Permissions = LayerPermission.Rename | LayerPermission.Delete;
            // Raised before the section group is added, so handlers see the sample array group
            // without its child yet.
            SampleGroupCreated?.Invoke(this, newSampleArrayGroup);

            // The section group is nested in the new sample array group and gets no permissions at
            // all.
            ILayerGroup sectionGroup = layersManagerService.CreateLayerGroup(arrayTomoLayerNameService.SectionGroupName, newSampleArrayGroup);
            arrayTomoDataService.GetOrCreateParameters(sectionGroup).ArrayTomoLayerType = ArrayTomoLayerType.SectionGroup;
            sectionGroup.PluginGuid = PluginGuidHolder.Guid;
            sectionGroup.Permissions = LayerPermission.None;
            SectionGroupCreated?.Invoke(this, sectionGroup);

            return newSampleArrayGroup;
        }

        /// <summary>
        /// Creates a group that represents the preview for sections. As well makes sure it is the very last group.
        /// </summary>
        /// <returns>The group that represents the preview for sections.</returns>
        public ILayerGroup CreateSectionPreviewLayerGroup()
        {
            // Created at the root, then moved relative to the current sample array group.
            ILayerGroup sectionPreviewGroup = layersManagerService.CreateLayerGroup(arrayTomoLayerNameService.SectionPreviewGroupName);
            List<ILayerGroup> rootGroups = layersManagerService.GetRootLayerGroups().ToList();
            ILayerGroup sampleArrayGroup = arrayTomoLayerHelper.CurrentSampleArrayGroup;
            if (sampleArrayGroup == null)
            {
                throw new InvalidOperationException("Array tomography is in a bad state. Should not be able to create a section preview group without a root Sample Array Group.");
            }
            // Moves the preview group back one step at a time, re-reading the root order after
            // each move, until its index is no greater than the sample array group's. It therefore
            // ends up ahead of that group in the list returned by GetRootLayerGroups.
            while (rootGroups.IndexOf(sectionPreviewGroup) > rootGroups.IndexOf(sampleArrayGroup))
            {
                layersManagerService.MoveLayerBack(sectionPreviewGroup);
                rootGroups = layersManagerService.GetRootLayerGroups().ToList();
            }
            return sectionPreviewGroup;
        }

        /// <summary>
        /// Creates a group that represents the preview for sections that are in refinement.
        /// </summary>
        /// <returns>The group that represents the preview for sections that are in refinement.</returns>
        public ILayerGroup CreateSectionRefinementPreviewGroup()
        {
            // Created at the root with no type tag, permissions or clean-up registration.
            return layersManagerService.CreateLayerGroup(arrayTomoLayerNameService.SectionRefinementPreviewGroupName);
        }

        /// <summary>
        /// Maps a tile set's offset from its source section onto the target section: both section
        /// origins are transformed, the offset is reapplied at the target origin, and the result is
        /// rotated about that origin by the difference in section rotations.
        /// </summary>
        private Position FindCorrectPositionOfTilesetInSection(IAnnotationLayer targetSection, ITileLayer existingTileSet)
        {
            if (existingTileSet != null)
            {
                IAnnotationLayer originalSection = arrayTomoLayerHelper.FindSectionThatHasTileLayer(existingTileSet);
                // The tile set's own R, or an empty angle, is subtracted from both section
                // rotations before they are applied.
                Angle originalTilesetOriginAngle = (existingTileSet.Origin.R.HasValue) ? existingTileSet.Origin.R.Value.ToBaseType() : Angle.Empty;

                Angle absoluteOriginalSectionRotation = ((originalSection.Origin.R.HasValue) ? originalSection.Origin.R.Value : Angle.Empty) - originalTilesetOriginAngle;
                Angle absoluteTargetSectionRotation = ((targetSection.Origin.R.HasValue) ? targetSection.Origin.R.Value : Angle.Empty) - originalTilesetOriginAngle;

                // Matrix is a struct, so these are copies; rotating them leaves the sections' own
                // transforms untouched.
                Matrix originalSectionTransform = originalSection.Transform;
                Matrix targetSectionTransform = targetSection.Transform;
                originalSectionTransform.Rotate(absoluteOriginalSectionRotation.Degrees);
                targetSectionTransform.Rotate(absoluteTargetSectionRotation.Degrees);

                // Origins are in the upper-left corner
                Point originalSectionOrigin = new Point(originalSection.Origin.X.Value.Meters, originalSection.Origin.Y.Value.Meters);
                originalSectionOrigin = originalSectionTransform.Transform(originalSectionOrigin);
                Point targetSectionOrigin = new Point(targetSection.Origin.X.Value.Meters, targetSection.Origin.Y.Value.Meters);
                targetSectionOrigin = targetSectionTransform.Transform(targetSectionOrigin);

                // Offset in meters of the tile set's origin from the source section's transformed
                // origin.
                double distanceToMoveInX = existingTileSet.Origin.X.Value.Meters - originalSectionOrigin.X;
                double distanceToMoveInY = existingTileSet.Origin.Y.Value.Meters - originalSectionOrigin.Y;

                double rotationDifference = targetSection.Rotation.Degrees - originalSection.Rotation.Degrees;

                Point newPosition = new Point(targetSectionOrigin.X + distanceToMoveInX, targetSectionOrigin.Y + distanceToMoveInY);

                Matrix matrix = Matrix.Identity;
                // Rotates the point about the target origin. Example: a 90° difference turns an
                // offset of (1, 0) from that origin into (0, 1).
                matrix.RotateAt(rotationDifference, targetSectionOrigin.X, targetSectionOrigin.Y);
                newPosition = matrix.Transform(newPosition);

                Length newPositionX = Length.FromMeters(newPosition.X);
                Length newPositionY = Length.FromMeters(newPosition.Y);
                // Only X, Y and the tile set's R are carried over; Z and both tilts are left
                // unset.
                Length? z = null;
                Angle? r = existingTileSet.Origin.R.HasValue ? existingTileSet.Origin.R.Value.ToBaseType() : null;
                Angle? at = null;
                Angle? bt = null;

                return new Position(newPositionX, newPositionY, z, r, at, bt);
            }
            // Reached only when existingTileSet is null.
            throw new Exception("Layer that is in tile set array is not a tile set layer.");
        }

        /// <summary>
        /// Walks the group's layers, skipping tilelayer itself, and returns the count of layers
        /// seen before the first one whose trailing number exceeds sectionIndex. Example: siblings
        /// numbered 1, 3 and 5 with section index 4 give index 2.
        /// </summary>
        private int FindCorrectIndex(ITileLayer tilelayer, ILayerGroup parentGroup, int sectionIndex)
        {
            int index = 0;
            foreach (ILayer layer in parentGroup.Layers)
            {
                if (!tilelayer.Equals(layer))
                {
                    if (GetIndexFromDisplayName(layer.DisplayName, TileSetIndexDelimiter) > sectionIndex)
                    {
                        return index;
                    }
                    index++;
                }
            }
            return index;
        }

        private int GetIndexFromDisplayName(string displayname, char delimiter)
        {
            // Takes the text after the last delimiter: "Array 001-0012" split on '-' yields 12. A
            // name with no number after the last '-' makes int.Parse throw.
            string[] displaynamesplitup = displayname.Split(delimiter);
            return int.Parse(displaynamesplitup[displaynamesplitup.Length - 1]);
        }

        private Angle DetermineRotationOffset(Angle firstAngle, Angle secondAngle)
        {
            // Negative angles gain 360° once, so −30° becomes 330°; the difference can still fall
            // anywhere between −360° and 360°.
            double firstAngleCorrectedAngle = firstAngle.Degrees < 0 ? firstAngle.Degrees + 360 : firstAngle.Degrees;
            double secondAngleCorrectedAngle = secondAngle.Degrees < 0 ? secondAngle.Degrees + 360 : secondAngle.Degrees;
            double differenceRotation = secondAngleCorrectedAngle - firstAngleCorrectedAngle;
            return Angle.FromDegrees(differenceRotation);
        }

        private void SetupTileLayer(ITileLayer tilelayer, IAnnotationLayer containingSection)
        {
            // Handlers receive the tile set and its section before its permissions are set.
            ArrayTomoTileSetCreated?.Invoke(this, new ATTileSetCreatedEventArgs(tilelayer, containingSection));
            SetTileLayerPermissions(tilelayer);
            // Runs on each progress change and locks the captured section once the tile set
            // reports acquired tiles.
            tilelayer.AcquisitionProgressChanged += (sender, args) =>
            {
                if (tilelayer.HasAcquiredTiles)
                {
                    arrayTomoLayerHelper.LockSection(containingSection);
                }
            };
        }

        private void SetTileLayerPermissions(ITileLayer tileLayer)
        {
            tileLayer.Permissions = LayerPermission.Rename | LayerPermission.MoveTo | LayerPermission.CopyTo | LayerPermission.Delete
                | LayerPermission.Align | LayerPermission.Export;
        }

        private String FindCorrectTileSetArrayGroupName()
        {
            // The sample array group's layer count, less the section group, gives the number of
            // existing tile set arrays.
            int counter = arrayTomoLayerHelper.CurrentSampleArrayGroup.Layers.Count - 1;
            //If the count is 1, that means that it will contain the section group which would throw off the count.
            //if the count is anything other than 1, that means there are more tilesetArrayGroups.
            counter++;//to go from 0 based indices to a 1 based indices (naming convention)
            // Example: a sample array holding only its section group has one layer, so counter is
            // 1 and the name is the default name, a space, and 1 filled to three digits.
            return arrayTomoLayerNameService.DefaultTileSetArrayName + TileSetArrayIndexDelimiter + arrayTomoLayerNameService.FillNumberWithZeros(counter, 3);
        }
    }
}
