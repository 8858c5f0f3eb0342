/*
 * View model for a location's compaction page. It holds four compaction results,
 * EmoduliCompaction, DeflectionCompaction, DeltaDeflectionCompaction and
 * CorrectedEmoduliCompaction, and each has a Has flag and a Details flag of the same name. It also
 * carries the location, its drops, flags for whether any data exists, whether nothing is selected
 * and whether to show the graph, plus an OxyPlot model refreshed through UpdatePlotModel.
 */
using Ralvitra.ViewModels.Base;
using OxyPlot;
using System.Collections.Generic;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Location;
using Ralvitra.Model.Compaction;
using Prism.Commands;

namespace Ralvitra.ViewModels.Compaction
{
    public interface ICompactionInfoPageViewModel : IBaseTabbedPageViewModel
    {
        RalvitraLocation Location { get; set; }

        Ralvitra.Model.Compaction.Compaction EmoduliCompaction { get; set; }
        bool HasEmoduliCompaction { get; set; }
        bool DetailsEmoduliCompaction { get; set; }

        Ralvitra.Model.Compaction.Compaction DeflectionCompaction { get; set; }
        bool HasDeflectionCompaction { get; set; }
        bool DetailsDeflectionCompaction { get; set; }

        Ralvitra.Model.Compaction.Compaction DeltaDeflectionCompaction { get; set; }
        bool HasDeltaDeflectionCompaction { get; set; }
        bool DetailsDeltaDeflectionCompaction { get; set; }

        Ralvitra.Model.Compaction.Compaction CorrectedEmoduliCompaction { get; set; }
        bool HasCorrectedEmoduliCompaction { get; set; }
        bool DetailsCorrectedEmoduliCompaction { get; set; }

        List<RalvitraDrop> Drops { get; set; }

        bool HasCompactionData { get; set; }
        bool NotSelectedCompactions { get; set; }
        bool ShowGraph { get; set; }

        //Commands
        DelegateCommand EmoduliInfoTapped { get; }
        /// <summary>
        /// Each InfoTapped command belongs to the compaction of the same name.
        /// </summary>
        DelegateCommand DeflectionInfoTapped { get; }
        DelegateCommand DeltaDeflectionInfoTapped { get; }
        DelegateCommand CorrectedEmoduliInfoTapped { get; }
        DelegateCommand CreateLocationCommand { get; }
        PlotModel GraphModel { get; set; }
        void UpdatePlotModel ();
    }
}
