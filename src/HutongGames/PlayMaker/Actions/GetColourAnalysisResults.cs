/*
 * Reads one mask's entry in a ColourAnalyzer's results and copies the requested figures into FSM
 * variables, filling only outputs that are not None and only when the analyzer object and mask
 * index are set. The named colour's count and share are found by matching colour model names,
 * whose positions index the mask's pixelCounts.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.RenderTexture)]
    [Tooltip("Gets the last captured texture of a named coloring page")]
    public class GetColourAnalysisResults : FsmStateAction
    {
		public FsmGameObject colourAnalyzerGO;
		public FsmInt maskIndex;

		public FsmString colourName;
		public FsmInt colourPixelCount;
		public FsmFloat colourPixelPercentage;			
		public FsmInt classifiedPixelCount;
		public FsmInt totalPixelCount;

        public override void Reset()
        {
        }

        public override void OnEnter()
        {
            if (colourAnalyzerGO.Value != null && !maskIndex.IsNone)
            {
				ColourAnalyzer analyzer = colourAnalyzerGO.Value.GetComponent<ColourAnalyzer>();
				if (!colourName.IsNone && !colourPixelCount.IsNone)
				{
					// Starting from zero, the largest count among models with a matching name is
					// kept, so a name that matches none leaves 0.
					colourPixelCount.Value = 0;
					for (int i = 0; i < analyzer.colourRecogniser.colourModels.Count; i++)
					{
						if (analyzer.colourRecogniser.colourModels[i].name == colourName.Value 
							&& analyzer.ColourAnalysisResults[maskIndex.Value].pixelCounts[i] > colourPixelCount.Value)
						{
							colourPixelCount.Value = analyzer.ColourAnalysisResults[maskIndex.Value].pixelCounts[i];
						}
					}
				}
                if (!colourName.IsNone && !colourPixelPercentage.IsNone)
				{
					colourPixelPercentage.Value = 0;

					for (int i = 0; i < analyzer.colourRecogniser.colourModels.Count; i++)
					{
						// The share is a fraction, not a percent: with counts 30 and 50 for two
						// models named red and 200 total pixels, the result is 0.25.
						if (analyzer.colourRecogniser.colourModels[i].name == colourName.Value
							&& ((float)analyzer.ColourAnalysisResults[maskIndex.Value].pixelCounts[i] / analyzer.ColourAnalysisResults[maskIndex.Value].totalPixelCount) > colourPixelPercentage.Value)
						{
							colourPixelPercentage.Value = ((float)analyzer.ColourAnalysisResults[maskIndex.Value].pixelCounts[i] / analyzer.ColourAnalysisResults[maskIndex.Value].totalPixelCount); 
					    }
				}	
				}
				if (!classifiedPixelCount.IsNone)
				{
					classifiedPixelCount.Value = analyzer.ColourAnalysisResults[maskIndex.Value].classifiedPixelCount;
				}
				if (!totalPixelCount.IsNone)
				{
					totalPixelCount.Value = analyzer.ColourAnalysisResults[maskIndex.Value].totalPixelCount;
				}
            }
            Finish();
        }
    }
}
