// Stand-in for the host's job engine registry behind IAddJobEngineService (Maps.Common.PerseusBase): keeps the engines
// plug-ins add; the ProcessingJobDirector runs jobs with them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Maps.Common.PerseusBase
{
    public class JobEngineService : IAddJobEngineService
    {
        private readonly List<IJobEngine> engines = new List<IJobEngine>();

        public IList<IJobEngine> Engines
        {
            get
            {
                lock (this.engines)
                {
                    return this.engines.ToList();
                }
            }
        }

        public void AddJobEngine(IJobEngine jobEngine)
        {
            if (jobEngine == null)
            {
                throw new ArgumentNullException(nameof(jobEngine));
            }

            lock (this.engines)
            {
                this.engines.Add(jobEngine);
            }
        }

        /// <summary>The first engine that can serve the job, or null.</summary>
        public IJobEngine FindEngine(IJob job)
        {
            return this.Engines.FirstOrDefault(e => e.CanServeJob(job));
        }
    }
}
