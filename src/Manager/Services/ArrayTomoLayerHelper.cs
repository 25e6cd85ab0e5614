using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Maps.Common.Extensions;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Services.DialogService;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services {
	/// <summary>
	/// Keeps the current sample array group, the current section group, and a map from each tile
	/// layer to its section, and turns section geometry into viewer moves. All three caches are
	/// rebuilt on project change and cleared when the sample array group is deleted.
	/// </summary>
	public sealed class ArrayTomoLayerHelper : IArrayTomoLayerHelper {
		public Color DefaultSectionColor => Color.SandyBrown;
		public Color SuccessStateSectionColor => Color.LightGreen;

		private readonly IArrayTomoDataService arrayTomoDataService;
		private IArrayTomoLayerNameService arrayTomoLayerNameService;
		private IArrayTomoCleanUpService arrayTomoCleanUpService;
		private readonly IMicroscopeManager microscopeManager;

		private ITileSetArrayService tileSetArrayService;

		private readonly ILayersManagerService layersManagerService;
		private readonly IViewerService viewerService;
		private readonly IDialogService dialogService;
		private readonly IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService;

		private readonly Dictionary<ITileLayer, IAnnotationLayer> tileSetSectionDictionary =
			new Dictionary<ITileLayer,IAnnotationLayer>();

		/// <summary>
		/// The project-change handler relies on the services given to SetupWithATServices. If it
		/// fires before that call, the error is caught and shown as an unexpected-error dialog.
		/// </summary>
		public ArrayTomoLayerHelper(IArrayTomoDataService arrayTomoDataService, IMicroscopeManager microscopeManager,
			ILayersManagerService layersManagerService, IViewerService viewerService, IApplicationService applicationService,
			IDialogService dialogService, IArrayTomoLayerTypeIdentifierService arrayTomoLayerTypeIdentifierService) {
			this.arrayTomoDataService = arrayTomoDataService;
			this.microscopeManager = microscopeManager;
			this.layersManagerService = layersManagerService;
			this.viewerService = viewerService;
			this.dialogService = dialogService;
			this.arrayTomoLayerTypeIdentifierService = arrayTomoLayerTypeIdentifierService;
			layersManagerService.TileLayerReset += (sender, args) => EnsureCorrectPlanesOnTileSet(args.TileLayer);
			applicationService.CurrentProjectChanged += (s, a) => ProjectChanged();
		}

		/// <summary>
		/// Second stage of setup. Each call adds another set of event handlers, so calling it twice
		/// makes every handler run twice.
		/// </summary>
		public void SetupWithATServices(IArrayTomoLayerNameService arrayTomoLayerNameService,
			IArrayTomoCleanUpService arrayTomoCleanUpService, IArrayTomoLayerCreationService arrayTomoLayerCreationService,
			ITileSetArrayService tileSetArrayService) {
			this.arrayTomoLayerNameService = arrayTomoLayerNameService;
			this.arrayTomoCleanUpService = arrayTomoCleanUpService;
			this.tileSetArrayService = tileSetArrayService;
			arrayTomoCleanUpService.SampleArrayGroupDeleted += (sender, args) => ClearLayerCaches();
			arrayTomoLayerCreationService.SampleGroupCreated += (sender, group) =>CurrentSampleArrayGroup = group; 
			arrayTomoLayerCreationService.SectionGroupCreated += (sender, group) =>CurrentSectionGroup = group;
			arrayTomoLayerCreationService.ArrayTomoTileSetCreated += ArrayTomoLayerCreationServiceOnArrayTomoTileSetCreated;
		}

		/// <summary>
		/// Grants delete, move, copy and rename only. Any other permission the layer had is
		/// dropped.
		/// </summary>
		public void UnlockSection(IAnnotationLayer section) {
			section.Permissions = LayerPermission.Delete | LayerPermission.Move | LayerPermission.Copy | LayerPermission.Rename;
		}

		public void LockSection(IAnnotationLayer section) {
			section.Permissions = LayerPermission.None;
		}

		public ILayerGroup CurrentSampleArrayGroup { get; private set; }

		public ILayerGroup CurrentSectionGroup { get; private set; }

		/// <summary>
		/// One entry is added per layer in the section group, so a layer that is not an
		/// IAnnotationLayer appears as null. The result is empty when there is no current section
		/// group.
		/// </summary>
		public IEnumerable<IAnnotationLayer> GetAllSections() {
			List<IAnnotationLayer> result = new List<IAnnotationLayer>();
			if (CurrentSectionGroup != null) {
				foreach (var layer in CurrentSectionGroup.Layers) {
					result.Add(layer as IAnnotationLayer);
				}
			}
			return result;
		}


		/// <summary>
		/// Returns null for a tile layer that has never been linked, or after the caches were
		/// cleared.
		/// </summary>
		public IAnnotationLayer FindSectionThatHasTileLayer(ITileLayer tilelayer) {
			return tileSetSectionDictionary.ContainsKey(tilelayer) ? tileSetSectionDictionary[tilelayer] : null;
		}

		/// <summary>
		/// Extrapolates one step past the second section, assuming even spacing: projected origin =
		/// second + (second - first). For example, sections at x = 1 mm and x = 3 mm project to x =
		/// 5 mm. That point is then rotated about the second section's origin by the change in
		/// total rotation.
		/// </summary>
		public void MoveViewToProjectedSection(IAnnotationLayer firstSection, IAnnotationLayer secondSection) {
			// rotate the viewer to face the second section
			var deltaStageRotation = secondSection.StageRotation + secondSection.Rotation - (firstSection.StageRotation + firstSection.Rotation);

			var deltaX = secondSection.Origin.X.Value.Meters - firstSection.Origin.X.Value.Meters;
			var deltaY = secondSection.Origin.Y.Value.Meters - firstSection.Origin.Y.Value.Meters;

			// undo  & adust the projected origin for any rotation it will see in the topography window

			var projectedOriginX = secondSection.Origin.X.Value.Meters + deltaX;
			var projectedOriginY = secondSection.Origin.Y.Value.Meters + deltaY;
			var projectedSecondSectionOrigin = new Position(projectedOriginX, projectedOriginY, null, null, null, null);
			var rotatedOriginUsingSecondSection = MathHelper.AdjustPositionForRotation(deltaStageRotation, projectedSecondSectionOrigin, secondSection.Origin);
			var deltaOriginX = rotatedOriginUsingSecondSection.X.Value.Meters - secondSection.StagePosition.X.Value.Meters;
			var deltaOriginY = rotatedOriginUsingSecondSection.Y.Value.Meters - secondSection.StagePosition.Y.Value.Meters;

			// The field of view is read before RotateViewer, so the offset below is measured in
			// the view as it was before this call rotated it.
			var actualFovX = viewerService.ActualFieldOfView.X.Meters;
			var actualFovY = viewerService.ActualFieldOfView.Y.Meters;
			viewerService.RotateViewer((float)(viewerService.ViewerRotation + deltaStageRotation).Degrees, false);


			// offset the current actual fov to get the new offset position of the origin of the second section
			var currentActualFov = new Position(actualFovX, actualFovY, null, null, null, null);
			var offsetFov = new Position(currentActualFov.X.Value.Meters + deltaOriginX, currentActualFov.Y.Value.Meters + deltaOriginY, null, null, null, null);
			var rotatedOffsetFov = MathHelper.AdjustPositionForRotation(deltaStageRotation, offsetFov, rotatedOriginUsingSecondSection);
			var newFov = viewerService.ActualFieldOfView;
			newFov.X = new LengthValue(rotatedOffsetFov.X.Value.Meters);
			newFov.Y = new LengthValue(rotatedOffsetFov.Y.Value.Meters);
			viewerService.CenterOn(newFov, false);
		}

		/// <summary>
		/// Keeps the current section's offset from the view centre and applies it to the target
		/// section. Both origins are first brought to the current stage R, then the target origin
		/// plus (view centre - current origin) is rotated about the target origin by the change in
		/// total rotation.
		/// </summary>
		public void MoveViewToSection(IAnnotationLayer currentSection, IAnnotationLayer targetSection, bool animate) {

			// take out the effect of stage rotation afte the current section is rotated.
			var zeroLength = Length.FromMeters(0);
			var zeroPosition = new Position {X = zeroLength, Y = zeroLength};
			// The current stage position must have an R value, because .Value is read.
			var deltaSection1StageRotation = currentSection.StageRotation - microscopeManager.CurrentStagePosition.R.Value;
			var deltaSection2StageRotation = targetSection.StageRotation - microscopeManager.CurrentStagePosition.R.Value;
			Position section1OriginRotatedByDeltaStageRotation = MathHelper.AdjustPositionForRotation(deltaSection1StageRotation, currentSection.Origin, zeroPosition);
			Position section2OriginRotatedByDeltaStageRotation = MathHelper.AdjustPositionForRotation(deltaSection2StageRotation, targetSection.Origin, zeroPosition);

			// center the view on the current stage position
			var fovCenterX = Length.FromMeters(viewerService.ActualFieldOfView.X.Meters);
			var fovCenterY = Length.FromMeters(viewerService.ActualFieldOfView.Y.Meters);
			var deltaXInCenteredView = fovCenterX - section1OriginRotatedByDeltaStageRotation.X.Value;
			var deltaYInCenteredView = fovCenterY - section1OriginRotatedByDeltaStageRotation.Y.Value;
			var projectedX = section2OriginRotatedByDeltaStageRotation.X.Value + deltaXInCenteredView;
			var projectedY = section2OriginRotatedByDeltaStageRotation.Y.Value + deltaYInCenteredView;

			// undo the rotation of the second sections origin  & adust the origin for any rotation it will see in the topography window.
			var projectedOrigin = new Position { X = projectedX, Y = projectedY};
			var deltaSectionRotation = (targetSection.Rotation + targetSection.StageRotation) - (currentSection.Rotation + currentSection.StageRotation);
			Position projectedOriginCorrectingForStageRotation = MathHelper.AdjustPositionForRotation(deltaSectionRotation, projectedOrigin, section2OriginRotatedByDeltaStageRotation);

			// offset the current actual fov to get the new offset position of the origin of the second section	
			var newFov = viewerService.ActualFieldOfView;
			newFov.X = projectedOriginCorrectingForStageRotation.X.Value.ToPluginType();
			newFov.Y = projectedOriginCorrectingForStageRotation.Y.Value.ToPluginType();

			// Without animation the viewer turns about the new centre and then jumps there. With
			// animation it turns by the same delta about its own pivot and centres with animation.
			if (!animate) {
				viewerService.RotateViewerAt(deltaSectionRotation.Degrees, new Point(newFov.X.Meters, newFov.Y.Meters));
				viewerService.CenterOn(newFov, false);
			}
			else {
				viewerService.RotateViewer((float)(viewerService.ViewerRotation + deltaSectionRotation).Degrees, true);
				viewerService.CenterOn(newFov, true);
			}
		}


		/// <summary>
		/// Centring and zooming come before the rotation.
		/// </summary>
		public void CenterViewOnSection(IAnnotationLayer targetSection) {
			viewerService.CenterAndZoomOn(targetSection, false);
			viewerService.RotateTo(targetSection, false);
		}

		/// <summary>
		/// The result depends on the current stage R: the origin is first turned by (section stage
		/// R - current stage R), then section.Transform is applied. The rectangle's angle is the
		/// section rotation minus the direction in which the transform sends the unit X vector.
		/// </summary>
		public FovRectangle GetTransformedSectionRegion(IAnnotationLayer section) {
			// get all the transforms for a section
			var sectionTransform = section.Transform;
			// remove the rotation applied to the origin of the section due to the current stage rotation in order to get the current true position of the origin
			var removeStageRotationMatrix = Matrix.Identity;
			removeStageRotationMatrix.Rotate(section.StageRotation.Degrees - microscopeManager.CurrentStagePosition.R.Value.Degrees);
			var rotatedOriginPosition = removeStageRotationMatrix.Transform(new Point(section.Origin.X.Value.Meters, section.Origin.Y.Value.Meters));
			// rotate the rectangle of the section around the true position of the origin of the section to establish a valid rectangle and use it to determine the angle of the section
			var sectionRotationMatrix = Matrix.Identity;
			sectionRotationMatrix.RotateAt((section.Rotation - section.StageRotation).Degrees, rotatedOriginPosition.X, rotatedOriginPosition.Y);
			var halfSectionWidth = section.Width.Meters/2.0;
			var halfSectionHeight = section.Height.Meters/2.0;
			var originX = rotatedOriginPosition.X;
			var originY = rotatedOriginPosition.Y;
			var topLeft = new Point(originX - halfSectionWidth, originY - halfSectionHeight);
			var topRight = new Point(originX + halfSectionWidth, originY - halfSectionHeight);
			var bottomRight = new Point(originX + halfSectionWidth, originY + halfSectionHeight);
			var bottomLeft = new Point(originX - halfSectionWidth, originY + halfSectionHeight);
			var rotatedRectangle = new[] {topLeft, topRight, bottomRight, bottomLeft};
			// Matrix.Transform on an array changes the array in place. The single-point overload
			// used for the origin returns a new point, which must be reassigned.
			sectionRotationMatrix.Transform(rotatedRectangle);
			var translatedOrigin = new Point(originX, originY);
			var pointsToTransform = new[] {new Point(0, 0), new Point(1, 0)};
			// now transform the points back to the tomo plugins transformation to get the tilt correct.
			sectionTransform.Transform(pointsToTransform);
			sectionTransform.Transform(rotatedRectangle);
			translatedOrigin = sectionTransform.Transform(translatedOrigin);
			// calculate the angle of the line between the two points and it to the the rotation ot the section 
			var p0X = pointsToTransform[0].X;
			var p0Y = pointsToTransform[0].Y;
			var p1X = pointsToTransform[1].X;
			var p1Y = pointsToTransform[1].Y;
			// Same direction as Math.Atan2(dy, dx). A vector along -X gives -π instead of π, and a
			// vertical vector divides by zero but still yields ±π/2 through Atan of ±Infinity. For
			// example, (0,0),(1,0) mapped to (0,0),(1,1) gives π/4. A transform that maps both
			// points to one point gives NaN.
			double tangentAngle;
			if (p0X < p1X) {
				if (p0Y < p1Y) {
					var deltaX = p1X - p0X;
					tangentAngle = Math.Atan((p1Y - p0Y) / deltaX);
				} else {
					var deltaX = p1X - p0X;
					tangentAngle = -Math.Atan((p0Y - p1Y) / deltaX);
				}
			} else {
				if (p0Y < p1Y) {
					var deltaX = p0X - p1X;
					tangentAngle = Math.PI - Math.Atan((p1Y - p0Y) / deltaX);
				} else {
					var deltaX = p0X - p1X;
					tangentAngle = Math.Atan((p0Y - p1Y) / deltaX) - Math.PI;
				}
			}
			var sectionAlignment = Angle.FromRadians(tangentAngle);
			// rotation is from the bottom right point which would be bulb bottom left in RENDARIO coord system
			var rectangleRotation = section.Rotation - sectionAlignment;
			// calculate the length of the transformed section between the the top left and bottom left point which would be bulb  top left and top right in RENDARIO coord system
			var length =  new Length(DetermineDistanceBetweenPoints(rotatedRectangle[0],rotatedRectangle[1]));
			var width =  new Length(DetermineDistanceBetweenPoints(rotatedRectangle[1],rotatedRectangle[2]));
			var transformedOriginX = new Length(translatedOrigin.X);
			var transformedOriginY = new Length(translatedOrigin.Y);
			var transformedRect = new FovRectangle(transformedOriginX, transformedOriginY, length, width, section.StageRotation, rectangleRotation);
			return transformedRect;
		}



		// this is used when the current stage rotation should not be taken into account.
		public FovRectangle GetTransformedSectionRegionIgnoringCurrentStageR(IAnnotationLayer section) {
			// get all the transforms for a section
			var sectionTransform = section.Transform; 
			// rotate the rectangle of the section around the true position of the origin of the section to establish a valid rectangle and use it to determine the angle of the section
			var rotatedOriginPosition = new Point(section.Origin.X.Value.Meters, section.Origin.Y.Value.Meters);
			// Same steps as GetTransformedSectionRegion, except that the stored origin is used
			// without turning it to the current stage R, so the result does not change as the
			// stage rotates. Keep the two methods in step.
			var sectionRotationMatrix = Matrix.Identity;
			sectionRotationMatrix.RotateAt((section.Rotation - section.StageRotation).Degrees, rotatedOriginPosition.X, rotatedOriginPosition.Y);
			var halfSectionWidth = section.Width.Meters/2.0;
			var halfSectionHeight = section.Height.Meters/2.0;
			var originX = rotatedOriginPosition.X;
			var originY = rotatedOriginPosition.Y;
			var topLeft = new Point(originX - halfSectionWidth, originY - halfSectionHeight);
			var topRight = new Point(originX + halfSectionWidth, originY - halfSectionHeight);
			var bottomRight = new Point(originX + halfSectionWidth, originY + halfSectionHeight);
			var bottomLeft = new Point(originX - halfSectionWidth, originY + halfSectionHeight);
			var rotatedRectangle = new[] {topLeft, topRight, bottomRight, bottomLeft};
			sectionRotationMatrix.Transform(rotatedRectangle);
			var translatedOrigin = new Point(originX, originY);
			var pointsToTransform = new[] {new Point(0, 0), new Point(1, 0)};
			// now transform the points back to the tomo plugins transformation to get the tilt correct.
			sectionTransform.Transform(pointsToTransform);
			sectionTransform.Transform(rotatedRectangle);
		    translatedOrigin = sectionTransform.Transform(translatedOrigin);
			// calculate the angle of the line between the two points and it to the the rotation ot the section 
			var p0X = pointsToTransform[0].X;
			var p0Y = pointsToTransform[0].Y;
			var p1X = pointsToTransform[1].X;
			var p1Y = pointsToTransform[1].Y;
			double tangentAngle;
			if (p0X < p1X) {
				if (p0Y < p1Y) {
					var deltaX = p1X - p0X;
					tangentAngle = Math.Atan((p1Y - p0Y) / deltaX);
				} else {
					var deltaX = p1X - p0X;
					tangentAngle = -Math.Atan((p0Y - p1Y) / deltaX);
				}
			} else {
				if (p0Y < p1Y) {
					var deltaX = p0X - p1X;
					tangentAngle = Math.PI - Math.Atan((p1Y - p0Y) / deltaX);
				} else {
					var deltaX = p0X - p1X;
					tangentAngle = Math.Atan((p0Y - p1Y) / deltaX) - Math.PI;
				}
			}
			var sectionAlignment = Angle.FromRadians(tangentAngle);
			// RENDARIO rotation is from the bottom right point (which would be bulb bottom left in RENDARIO coord system)
			var rectangleRotation = section.Rotation - sectionAlignment;
			// calculate the length of the transformed section between the the top left and bottom left point which would be bulb  top left and top right in RENDARIO coord system
			var length =  new Length(DetermineDistanceBetweenPoints(rotatedRectangle[0],rotatedRectangle[1]));
			var width =  new Length(DetermineDistanceBetweenPoints(rotatedRectangle[1],rotatedRectangle[2]));
			var transformedOriginX = new Length(translatedOrigin.X);
			var transformedOriginY = new Length(translatedOrigin.Y);
			var transformedRect = new FovRectangle(transformedOriginX, transformedOriginY, length, width, section.StageRotation, rectangleRotation);
			return transformedRect;
		}

		/// <summary>
		/// R carries the transformed rectangle's angle, not a stage rotation. Z, AT and BT come
		/// from the section's own origin. Like GetTransformedSectionRegion, the result depends on
		/// the current stage R.
		/// </summary>
		public Position GetTransformedSectionOrigin(IAnnotationLayer section) {
			var effectiveRegion = GetTransformedSectionRegion(section);
			return new Position {
				X = effectiveRegion.X.ToBaseType(),
				Y = effectiveRegion.Y.ToBaseType(),
				Z = section.Origin.Z,
				R = effectiveRegion.Angle.ToBaseType(),
				AT = section.Origin.AT,
				BT = section.Origin.BT
			};
		}

		/// <summary>
		/// Relinks every tile layer listed in the section's parameters; listed Guids with no
		/// matching layer are skipped. The section is locked as soon as any linked tile set has
		/// acquired tiles, and it is never unlocked here.
		/// </summary>
		private void SetupSectionLayer(IAnnotationLayer sectionLayer) {
			arrayTomoCleanUpService.RegisterSectionCleanup(sectionLayer);
			var tomoSectionParameters = arrayTomoDataService.GetOrCreateParameters(sectionLayer);
			var isFirmlyCommitted = false;
			foreach (var layerData in tomoSectionParameters.Layers) {
				var foundLayer = layersManagerService.FindLayer(layerData.LayerGuid);
				if (foundLayer == null)
					continue;
				if (foundLayer is ITileLayer foundTileLayer) {
					AddTileSetSectionLink(foundTileLayer,sectionLayer);
					arrayTomoCleanUpService.RegisterTileSetCleanUp(foundTileLayer);
					if (foundTileLayer.HasAcquiredTiles)
						isFirmlyCommitted = true;
				}
			}
			if (isFirmlyCommitted)
				LockSection(sectionLayer);
		}

		/// <summary>
		/// Caches are cleared first so that nothing from the previous project survives. There is no
		/// break, so if several root groups are sample array groups the last one becomes current. A
		/// failure part way through leaves whatever was set up before it.
		/// </summary>
		private void ProjectChanged() {
			try {
				ClearLayerCaches();
				foreach (var rootGroup in layersManagerService.GetRootLayerGroups()) {
					var rootGroupParameters = arrayTomoDataService.GetParameters(rootGroup);
					if (rootGroupParameters == null || rootGroupParameters.ArrayTomoLayerType != ArrayTomoLayerType.SampleArrayGroup)
						continue;
					CurrentSampleArrayGroup = rootGroup;
					foreach (var layer in CurrentSampleArrayGroup.Layers) {
						if (layer is ILayerGroup layerGroup) {
							var parameters = arrayTomoDataService.GetParameters(layerGroup);
							// Child groups that are not the section group are all treated as tile
							// set arrays.
							if (parameters.ArrayTomoLayerType == ArrayTomoLayerType.SectionGroup) {
								CurrentSectionGroup = layerGroup;
								foreach (var sectionLayer in CurrentSectionGroup.Layers) {
									SetupSectionLayer(sectionLayer as IAnnotationLayer);
								}
							} else {
								arrayTomoLayerNameService.RegisterTileSetArrayForNamingChange(layerGroup);
								tileSetArrayService.RegisterTileSetArrayForSynchronization(layerGroup);
							}
						}
					}
				}
			} catch (Exception e) {
				dialogService.ShowUnexpectedError("Something went wrong trying to load array tomography data for loading project.", e, true);
			}
		}

		private void ClearLayerCaches() {
			tileSetSectionDictionary.Clear();
			CurrentSampleArrayGroup = null;
			CurrentSectionGroup = null;
		}

		private double DetermineDistanceBetweenPoints(Point p1, Point p2) {
			return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
		}

		private void ArrayTomoLayerCreationServiceOnArrayTomoTileSetCreated(object sender, ATTileSetCreatedEventArgs e) {
			AddTileSetSectionLink(e.NewTileLayer, e.ContainingSection);
		}

		/// <summary>
		/// A tile layer belongs to one section; relinking it replaces the earlier section.
		/// </summary>
		private void AddTileSetSectionLink(ITileLayer tileLayer, IAnnotationLayer section) {
			if (tileSetSectionDictionary.ContainsKey(tileLayer)) {
				tileSetSectionDictionary[tileLayer] = section;
			} else {
				tileSetSectionDictionary.Add(tileLayer, section);
			}
		}

		/// <summary>
		/// Puts the first, display and reference planes back on the section's index after a reset,
		/// so the tile set stays on its section's plane. This relies on the tile layer having been
		/// linked to a section beforehand.
		/// </summary>
		private void EnsureCorrectPlanesOnTileSet(ITileLayer tileLayer) {		
			if (arrayTomoLayerTypeIdentifierService.IsLayerFromArrayTomo(tileLayer)) {		
				var section = FindSectionThatHasTileLayer(tileLayer);
				var parameters = arrayTomoDataService.GetParameters(section);
				tileLayer.FirstPlaneIndex = parameters.SectionIndex;
				tileLayer.DisplayPlaneIndex = parameters.SectionIndex;
				tileLayer.ReferencePlaneIndex = parameters.SectionIndex;
			}
		}

		public void SetLayerSelectionState(bool state) {
			viewerService.SetLayerSelectionState(state);
		}

	}

}
