/*
 * Plots five kill/death ratios as slider nodes around a middle reference value and joins them with
 * two line renderers. Graph finds the highest and lowest ratio, and CalculateSliderBounds scales
 * the two sides so that both share one scale. GraphNode then sets each slider's value and colour:
 * at or above the middle on the positive side, below it on the negative side. GraphLines runs last
 * because it reads the slider values, sorting each segment into the positive or negative line by
 * the sign of the segment's end node.
 */
using SYBEVAN;
using Source.Core.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Source.Game.UI.Menus.Profile
{
	public class KillDeathGraph : SYBEVANBehaviour
	{
		/// <summary>
		/// At least five sliders are indexed; slider 0 shows killDeath5 and slider 4 shows
		/// killDeath1, so the arguments are plotted in reverse order.
		/// </summary>
		[SerializeField] private Slider[] _graphNodeSliders;
		[SerializeField] private UILineRenderer _positiveLine;
		[SerializeField] private UILineRenderer _negativeLine;

		/// <summary>
		/// Overrides Awake without calling base.Awake, so the base class's Awake setup does not run
		/// here.
		/// </summary>
		protected override void Awake()
		{
		}

		public void Graph(float middleLineKDR, Color positiveColor, Color negativeColor, float killDeath1, float killDeath2, float killDeath3, float killDeath4, float killDeath5)
		{
			var highestKDR = Mathf.Max(killDeath1, Mathf.Max(killDeath2, Mathf.Max(killDeath3, Mathf.Max(killDeath4, killDeath5))));
			var lowestKDR = Mathf.Min(killDeath1, Mathf.Min(killDeath2, Mathf.Min(killDeath3, Mathf.Min(killDeath4, killDeath5))));

			CalculateSliderBounds(lowestKDR, middleLineKDR, highestKDR, out var sliderMinValue, out var sliderMaxValue);

			GraphNode(_graphNodeSliders[0], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath5, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[1], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath4, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[2], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath3, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[3], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath2, lowestKDR, middleLineKDR, highestKDR);
			GraphNode(_graphNodeSliders[4], positiveColor, negativeColor, sliderMinValue, sliderMaxValue, killDeath1, lowestKDR, middleLineKDR, highestKDR);

			_positiveLine.color = positiveColor;
			_negativeLine.color = negativeColor;

			GraphLines(_positiveLine, _negativeLine, _graphNodeSliders);
		}

		private static void GraphNode(Slider slider, Color positiveColor, Color negativeColor, float sliderMinValue, float sliderMaxValue, float graphedKDR, float lowestKDR, float middleLineKDR, float highestKDR)
		{
			// A value equal to the middle counts as positive. When highest equals middle within
			// 0.001, positive nodes sit at 0, which avoids remapping over an empty range.
			if (graphedKDR >= middleLineKDR) // KDR is in the positive
			{
				slider.targetGraphic.color = positiveColor;
				if (Mathf.Abs(middleLineKDR - highestKDR) < 0.001f)
				{
					slider.value = 0.0f;
				}
				else
				{
					slider.value = MathUtility.RemapNumber(graphedKDR, middleLineKDR, highestKDR, 0.0f, sliderMaxValue);
				}
			}
			else // KDR is in the negative
			{
				// This branch needs graphedKDR below the middle, so lowest is below the middle and
				// the source range is not empty.
				slider.targetGraphic.color = negativeColor;
				slider.value = MathUtility.RemapNumber(graphedKDR, lowestKDR, middleLineKDR, sliderMinValue, 0.0f);
			}
		}

		/// <summary>
		/// The side farther from the middle keeps magnitude 1 and the nearer side shrinks in
		/// proportion. For example, lowest 0.5, middle 1 and highest 3 give distances 0.5 and 2, so
		/// the bounds are -0.25 and 1. If either distance is zero, the bounds stay at -1 and 1.
		/// </summary>
		private static void CalculateSliderBounds(float lowestKDR, float middleLineKDR, float highestKDR, out float sliderMinValue, out float sliderMaxValue)
		{
			var highestKDRToMiddleLineDistance = Mathf.Abs(middleLineKDR - highestKDR);
			var lowestKDRToMiddleLineDistance = Mathf.Abs(middleLineKDR - lowestKDR);

			// Sliders value range is -1, 1 by default, because we have 2 values, a min(-1) and max(1)
			sliderMinValue = -1.0f;
			sliderMaxValue = 1.0f;

			if (!lowestKDRToMiddleLineDistance.IsZero() && !highestKDRToMiddleLineDistance.IsZero())
			{
				if (highestKDRToMiddleLineDistance > lowestKDRToMiddleLineDistance)
					sliderMinValue = sliderMinValue * (lowestKDRToMiddleLineDistance / highestKDRToMiddleLineDistance);
				else if (lowestKDRToMiddleLineDistance > highestKDRToMiddleLineDistance)
					sliderMaxValue = sliderMaxValue * (highestKDRToMiddleLineDistance / lowestKDRToMiddleLineDistance);
			}
		}

		/// <summary>
		/// Each pair of neighbouring sliders forms one segment, stored as two points per segment in
		/// the chosen line's m_points array.
		/// </summary>
		private static void GraphLines(UILineRenderer positiveLine, UILineRenderer negativeLine, Slider[] graphNodeSliders)
		{
			var numSegments = graphNodeSliders.Length - 1;
			CountPositiveAndNegativeSegments(graphNodeSliders, out var positiveLineSegmentCount, out var negativeLineSegmentCount);

			// Sizes must match the counts, because the loop below fills exactly that many pairs
			// per line.
			PrepareLineRendererArray(ref positiveLine.m_points, positiveLineSegmentCount * 2);
			PrepareLineRendererArray(ref negativeLine.m_points, negativeLineSegmentCount * 2);

			var positiveSegmentCount = 0;
			var negativeSegmentCount = 0;
			for (var nodeSliderIndex = 0; nodeSliderIndex < numSegments; nodeSliderIndex++)
			{
				var endNodeSlider = graphNodeSliders[nodeSliderIndex + 1];
				var startPoint = GetNodePosition(graphNodeSliders[nodeSliderIndex]);
				var endPoint = GetNodePosition(endNodeSlider);

				// Trim off the start and end of the line segment so the line does not extend past the edges of the nodes
				TrimLineSegment(ref startPoint, ref endPoint, 15f);

				// Uses the same end-node test as CountPositiveAndNegativeSegments, so the write
				// indexes stay within the arrays prepared above.
				if (endNodeSlider.value >= 0.0f) // KDR is in the positive
				{
					positiveLine.m_points[positiveSegmentCount * 2] = startPoint;
					positiveLine.m_points[positiveSegmentCount * 2 + 1] = endPoint;
					positiveSegmentCount++;
				}
				else // KDR is in the negative
				{
					negativeLine.m_points[negativeSegmentCount * 2] = startPoint;
					negativeLine.m_points[negativeSegmentCount * 2 + 1] = endPoint;
					negativeSegmentCount++;
				}
			}

			// SetAllDirty makes the Graphic rebuild, so the new points and colours are drawn.
			positiveLine.SetAllDirty();
			negativeLine.SetAllDirty();
		}

		/// <summary>
		/// Reallocates only when the array is missing or too short. Otherwise it zeroes the tail,
		/// so points left from a larger earlier graph collapse to the origin; with length 8 and
		/// size 4, indexes 4 to 7 are cleared.
		/// </summary>
		private static void PrepareLineRendererArray(ref Vector2[] array, int size)
		{
			if (array == null || array.Length < size)
			{
				array = new Vector2[size];
			}
			else
			{
				for (var i = size; i < array.Length; i++)
				{
					array[i] = Vector2.zero;
				}
			}
		}

		private static void CountPositiveAndNegativeSegments(Slider[] sliders, out int positiveLineSegmentCount, out int negativeLineSegmentCount)
		{
			var lastNodeIndex = sliders.Length - 1;
			positiveLineSegmentCount = 0;
			negativeLineSegmentCount = 0;

			for (var nodeSliderIndex = 0; nodeSliderIndex < lastNodeIndex; nodeSliderIndex++)
			{
				var nextNodeSlider = sliders[nodeSliderIndex + 1];
				if (nextNodeSlider.value >= 0.0f) // KDR is in the positive
				{
					positiveLineSegmentCount++;
				}
				else // KDR is in the negative
				{
					negativeLineSegmentCount++;
				}
			}
		}

		/// <summary>
		/// x comes from the slider's anchored position, and y scales half the slider height by its
		/// value. A height of 200 and a value of -0.5 give y = -50.
		/// </summary>
		private static Vector2 GetNodePosition(Slider nodeSlider)
		{
			var sliderRectTransform = (RectTransform)nodeSlider.transform;
			Vector2 nodePosition;
			{
				nodePosition.x = sliderRectTransform.anchoredPosition.x;
				nodePosition.y = sliderRectTransform.sizeDelta.y * 0.5f * nodeSlider.value;
			}

			return nodePosition;
		}

		/// <summary>
		/// Pulls each end inward by half of trimAmount along the segment direction, so (0,0) to
		/// (100,0) with 15 becomes (7.5,0) to (92.5,0). Coincident points normalize to zero and
		/// stay where they are.
		/// </summary>
		private static void TrimLineSegment(ref Vector2 startPoint, ref Vector2 endPoint, float trimAmount)
		{
			Vector2 lineVector;
			{
				lineVector.x = endPoint.x - startPoint.x;
				lineVector.y = endPoint.y - startPoint.y;
				lineVector.Normalize();
			}

			var trimOffsetX = lineVector.x * trimAmount * 0.5f;
			var trimOffsetY = lineVector.y * trimAmount * 0.5f;

			startPoint.x += trimOffsetX;
			startPoint.y += trimOffsetY;
			endPoint.x -= trimOffsetX;
			endPoint.y -= trimOffsetY;
		}
	}
}
