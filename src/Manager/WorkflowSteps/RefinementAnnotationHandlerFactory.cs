/*
 * Builds one RefinementAnnotationHandler per section layer and hands it the workflow and services
 * this factory was constructed with, so every handler it makes shares the same workflow,
 * selection, positioning, layer, annotation and layer-creation services.
 */
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Plugins;
using Maps.Plugins.Interfaces.Services;
using Maps.Plugins.Interfaces.UIElements;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services.Interfaces;
using Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.Services;

namespace Rendario.Applications.Perseus.Plugin.ArrayTomography.Plugin.Manager.WorkflowSteps
{
    public class RefinementAnnotationHandlerFactory : IRefinementAnnotationHandlerFactory
    {
        /// <summary>
        /// These are held only so they can be passed on to each handler; the factory itself calls
        /// none of them.
        /// </summary>
        private readonly IArrayTomoWorkflow workflow;
        private readonly ISelectionService selectionService;
        private readonly IRefinementPositioningService refinementPositioningService;
        private readonly ILayersManagerService layersManagerService;
        private readonly IAnnotationManager annotationManager;
        private readonly IArrayTomoLayerCreationService arrayTomoLayerCreationService;

        public RefinementAnnotationHandlerFactory(IArrayTomoWorkflow workflow,
                                                  ISelectionService selectionService,
                                                  IRefinementPositioningService refinementPositioningService,
                                                  ILayersManagerService layersManagerService,
                                                  IAnnotationManager annotationManager,
                                                  IArrayTomoLayerCreationService arrayTomoLayerCreationService)
        {
            this.workflow = workflow;
            this.selectionService = selectionService;
            this.arrayTomoLayerCreationService = arrayTomoLayerCreationService;
            this.refinementPositioningService = refinementPositioningService;
            this.layersManagerService = layersManagerService;
            this.annotationManager = annotationManager;
        }
        
        /// <summary>
        /// Each call creates a new handler that subscribes to selection changes in its constructor,
        /// so two calls for the same section yield two independent handlers that both raise
        /// SelectedByUser for it.
        /// </summary>
        public IRefinementAnnotationHandler Create(IAnnotationLayer originalSection)
        {
            return new RefinementAnnotationHandler(workflow, originalSection, selectionService, refinementPositioningService, layersManagerService, annotationManager, arrayTomoLayerCreationService);
        }
    }


}
