/*
 * Base job type for the treatment queue: each job gets an ID from the signed-in user state, an
 * area, and a TreatmentLogic built from its label and icon; EntityTreatment wraps a callback that
 * does the work.
 */
namespace RenveTec.ViewModels
{
    using RenveTec.Logic;
    using RenveTec.Models;
    using System;
    using System.Threading.Tasks;

    public class Treatment
    {
        public int ID { get; set; }

        public Area Area { get; set; }

        public TreatmentLogic Logic { get; set; }

        public Treatment(string label, Area area, string icon = "\uf341")
        {
            ID = GlobalUser.GlobalUserVM.Instance.LocalUniqueIdentifier;
            Area = area;
            this.Logic = new TreatmentLogic(label, icon);
        }
    }

    public class EntityTreatment : Treatment
    {
        /// <summary>
        /// The queue calls this with true; a null result marks the job failed.
        /// </summary>
        public Func<bool, Task<NavigateToScopeInfo>> EntityCallback { get; set; }

        public EntityTreatment(string label, Area area, Func<bool, Task<NavigateToScopeInfo>> entityCallback = null) : base(label, area)
        {
            EntityCallback = entityCallback;
        }
    }
}
