using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.Workflow;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Workflow;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.ViewModels.Workflow;
using Xunit;
using static Maps.Plugins.Interfaces.Services.DialogFactoryService.Dialogs.MessageDialog;

namespace ArrayTomography.Tests
{
    /// <summary>
    /// ArrayTomoWorkflow and the steps it moves between. Under Mono the workflow cannot select SectionDefinitionStep or
    /// OrderSectionsStep (their OnStepSelected subscribes WPF hot-key handlers), so the workflow tests run it on the
    /// steps it can select, in the plug-in's order; the two steps are driven directly in their own test files.
    /// </summary>
    public class WorkflowTests
    {
        [Fact]
        public void Start_RestoresTheStateSavedOnTheSampleGroupAndOpensTheFirstStep()
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 2);
            var sample = f.ArrayTomoLayerHelper.CurrentSampleArrayGroup;
            var previews = f.ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();
            var refinementPreviews = f.ArrayTomoLayerCreationService.CreateSectionRefinementPreviewGroup();
            // State is saved on the sample group before the workflow exists, so everything
            // asserted below must come from Start restoring it.
            f.ArrayTomoWorkflowStateService.SaveSectionOrderStatus(sample, true);
            f.ArrayTomoWorkflowStateService.SaveSectionPreviewLayergroup(sample, previews);
            f.ArrayTomoWorkflowStateService.SaveSectionRefinementPreviewLayergroup(sample, refinementPreviews);
            var workflow = CreateSelectableWorkflow(f);

            f.WorkflowService.StartWorkflow(workflow);

            Assert.Same(f.SectionPreviewStep, workflow.CurrentStep);
            Assert.Equal(sections, workflow.FoundSections);
            Assert.True(workflow.HasOrderedSections);
            Assert.Same(previews, workflow.ATSectionPreviewGroup);
            // The saved refinement preview group must be gone from the layer tree once the
            // workflow starts, unlike the section preview group, which is taken over.
            Assert.Null(f.Layers.FindLayer(refinementPreviews.Guid));
            // While the workflow runs, sections carry no layer permissions. Compare the NoMovement
            // they get when it ends.
            Assert.All(sections, s => Assert.Equal(Maps.Plugins.DataTypes.LayerPermission.None, s.Permissions));
            Assert.True(f.SectionPreviewStep.IsCompleted);
            Assert.True(workflow.NextStepAvailable());
        }

        [Fact]
        public void MoveNextAndPrevious_OpenTheNeighbouringStepsAndLeaveTheFormer()
        {
            var f = new PluginFixture();
            CreateSections(f, 2);
            var workflow = CreateSelectableWorkflow(f);
            f.WorkflowService.StartWorkflow(workflow);
            var previews = f.ArrayTomoLayerCreationService.CreateSectionPreviewLayerGroup();
            workflow.ATSectionPreviewGroup = previews;

            workflow.MoveNext();
            Assert.Same(f.CreateTileSetArraysStep, workflow.CurrentStep);
            Assert.True(f.CreateTileSetArraysStep.CanCreateTileSets);
            // previews left incomplete are dropped when the preview step is completed
            Assert.Null(f.Layers.FindLayer(previews.Guid));

            workflow.MovePrevious();
            Assert.Same(f.SectionPreviewStep, workflow.CurrentStep);
            Assert.False(workflow.PreviousStepAvailable());
        }

        [Fact]
        public void MoveNextFromTheLastStep_EndsTheWorkflow()
        {
            var f = new PluginFixture();
            var sections = CreateSections(f, 2);
            var workflow = CreateSelectableWorkflow(f);
            var finished = 0;
            workflow.WorkflowFinished += (s, e) => finished++;
            f.WorkflowService.StartWorkflow(workflow);
            workflow.MoveNext();
            // Two moves from the first selectable step pass through CreateTileSetArraysStep and
            // reach AcquireTileSetsStep, the last of the three.
            workflow.MoveNext();
            Assert.Same(f.AcquireTileSetsStep, workflow.CurrentStep);

            workflow.MoveNext();

            Assert.Equal(1, finished);
            Assert.Null(f.WorkflowService.CurrentWorkflow);
            Assert.All(sections, s => Assert.Equal(Maps.Plugins.DataTypes.LayerPermission.NoMovement, s.Permissions));
            Assert.True(f.ViewerInteraction.ResetToDefaultControlCount > 0);
        }

        [Fact]
        public void MoveNextWhenOnlySkippedStepsFollow_EndsTheWorkflow()
        {
            var f = new PluginFixture();
            CreateSections(f, 2);
            var workflow = f.CreateWorkflow();
            // The steps are replaced outright, so the only step after the preview step is one
            // whose SkipStep is true.
            workflow.Steps = new List<IWorkflowStep> { f.SectionPreviewStep, new SkippedStep(f, workflow) };
            var finished = 0;
            workflow.WorkflowFinished += (s, e) => finished++;
            f.WorkflowService.StartWorkflow(workflow);

            workflow.MoveNext();

            Assert.Equal(1, finished);
            // The skipped step is never selected. Moving next finishes the workflow instead.
            Assert.IsNotType<SkippedStep>(workflow.CurrentStep);
        }

        [Fact]
        public async Task ResetAllATData_DeletesTheSampleGroup()
        {
            var f = new PluginFixture();
            CreateSections(f, 2);
            var sample = f.ArrayTomoLayerHelper.CurrentSampleArrayGroup;
            var workflow = f.CreateWorkflow();
            // FoundSections is filled here, so that the reset below has sections to clear.
            workflow.CheckForFoundSections();

            Assert.True(await workflow.ResetAllATData());

            Assert.Null(f.Layers.FindLayer(sample.Guid));
            Assert.Null(workflow.ATLayerGroup);
            Assert.Empty(workflow.FoundSections);
        }

        [Fact]
        public void DisposedStepsAndServices_NoLongerFollowTheLayerTreeOrTheSelection()
        {
            var f = new PluginFixture();
            var workflow = CreateSelectableWorkflow(f);
            f.WorkflowService.StartWorkflow(workflow);
            workflow.MoveNext();
            Assert.Same(f.CreateTileSetArraysStep, workflow.CurrentStep);
            var templateChanges = 0;
            // Subscribed before disposal. After disposal, deleting a layer group must raise no
            // template change.
            f.SectionDefinitionStep.SectionTemplateImageChanged += (s, e) => templateChanges++;

            f.CreateTileSetArraysStep.Dispose();
            f.SectionDefinitionStep.Dispose();
            ((IDisposable)f.TileSetArrayService).Dispose();

            // the disposed current step starts no disposed timer (that would throw)
            f.Layers.DeleteLayer(f.Layers.CreateLayerGroup("Other"));
            // Selecting a tile set array layer after the service is disposed must leave
            // TilesetSelected false.
            f.Selection.SelectLayer(TabsAndStitchingTests.NewTileSetArray(f, 2).Layers[0]);

            Assert.Equal(0, templateChanges);
            Assert.False(f.TileSetArrayService.TilesetSelected);
        }

        // ---- helpers shared by the step tests ----

        /// <summary>The workflow with the steps Mono can select (the plug-in's order, less the two with WPF hot keys).</summary>
        internal static ArrayTomoWorkflow CreateSelectableWorkflow(PluginFixture f)
        {
            var workflow = f.CreateWorkflow();
            // SectionDefinitionStep and OrderSectionsStep are dropped because they subscribe WPF
            // hot-key handlers when selected. The rest keep the plug-in's order.
            workflow.Steps = workflow.Steps.Where(s => !(s is SectionDefinitionStep) && !(s is OrderSectionsStep)).ToList();
            return workflow;
        }

        /// <summary>A sample array group with count sections of 500 x 300 µm, 1 mm apart along x, as the plug-in makes them.</summary>
        internal static List<IAnnotationLayer> CreateSections(PluginFixture f, int count)
        {
            f.ArrayTomoLayerCreationService.CreateNewSampleArrayGroup();
            var group = f.ArrayTomoLayerHelper.CurrentSectionGroup;
            // Section i sits at x = i * 1e-3, so a count of 2 places sections at 0 and 0.001, 1 mm
            // apart.
            return Enumerable.Range(0, count)
                .Select(i => f.ArrayTomoLayerCreationService.CreateSectionLayer(group, new Position(i * 1e-3, 0.0),
                    Length.FromMicrometers(500), Length.FromMicrometers(300), Angle.FromDegrees(0), Angle.FromDegrees(0),
                    f.AnnotationManager))
                .ToList();
        }

        /// <summary>A step the workflow passes over.</summary>
        private sealed class SkippedStep : ArrayTomoWorkflowStep
        {
            public SkippedStep(PluginFixture f, IArrayTomoWorkflow workflow)
                : base("Skipped", workflow, f.ArrayTomoLayerHelper, f.Dialogs, f.Dialogs, f.ArrayTomoCleanUpService, f.LoggingService)
            {
            }

            /// <summary>
            /// A true SkipStep makes the workflow pass over this step when moving.
            /// </summary>
            public override bool SkipStep => true;
        }

        internal static void Invoke(object target, string method)
        {
            // Only non-public instance methods are found, with no arguments. A missing name makes
            // GetMethod return null and fails here with NullReferenceException, and overloads of
            // the name raise AmbiguousMatchException. An exception thrown by the method itself
            // arrives wrapped in TargetInvocationException.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
        }
    }
}
