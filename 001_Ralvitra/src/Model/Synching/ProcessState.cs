/*
 * Bindable progress record: a work state, a status text, a progress-support flag, and current and
 * total counts. Each property raises change notification when it changes. Nothing here keeps the
 * current count within the total.
 */
using Ralvitra.Services.DataAccess;
using SQLite;

namespace Ralvitra.Model.Synching
{
    public class ProcessState : Prism.Mvvm.BindableBase
    {
        WorkState workState;
        public WorkState State
        {
            get { return workState; }
            set { SetProperty(ref workState, value); }
        }

        string stateOutput;
        public string StateOutput
        {
            get { return stateOutput; }
            set { SetProperty(ref stateOutput, value); }
        }

        bool progressStateSupport;
        public bool ProgressStateSupport
        {
            get { return progressStateSupport; }
            set { SetProperty(ref progressStateSupport, value); }
        }


        int progressTotal;
        public int ProgressTotal
        {
            get { return progressTotal; }
            set { SetProperty(ref progressTotal, value); }
        }

        int progressCurent;
        public int ProgressCurent
        {
            get { return progressCurent; }
            set { SetProperty(ref progressCurent, value); }
        }
    }


}
