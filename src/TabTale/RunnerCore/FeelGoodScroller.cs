using UnityEngine;

namespace TabTale.RunnerCore
{
	/// <summary>
	/// Positions of a row of nodes, spacing apart. translatedValues[k] = k * spacing + offset;
	/// SlideToNode eases the offset, frame by frame, until node i sits at 0 (on the slider, if one
	/// is set, so that where the slider was dragged is taken into account).
	/// </summary>
	public class FeelGoodScroller : MonoBehaviour
	{
		public float spacing = 1f;
		// Share of the remaining gap closed per second (times deltaTime, capped at all of it).
		public float easeSpeed = 8f;
		public Transform slider;
		public float[] translatedValues = new float[0];

		private float _offset;
		private float _targetOffset;

		public int currentNode { get; private set; }

		public void CreateNodes(int count)
		{
			translatedValues = new float[count];
			currentNode = 0;
			_offset = _targetOffset = 0f;
			Apply();
		}

		public void SlideToNode(int index)
		{
			if (translatedValues.Length == 0)
			{
				return;
			}
			currentNode = Mathf.Clamp(index, 0, translatedValues.Length - 1);
			_targetOffset = -currentNode * spacing - (slider != null ? slider.localPosition.x : 0f);
		}

		private void Update()
		{
			if (_offset == _targetOffset)
			{
				return;
			}
			_offset = Mathf.Lerp(_offset, _targetOffset, Mathf.Clamp(easeSpeed * Time.deltaTime, 0f, 1f));
			if (Mathf.Abs(_offset - _targetOffset) < 0.001f)
			{
				_offset = _targetOffset;
				// At rest the offset moves onto the slider, whose position alone then tells the
				// centred node (as SlotSlider's drag snapping and end checks read it).
				if (slider != null)
				{
					slider.localPosition += Vector3.right * _offset;
					_offset = _targetOffset = 0f;
				}
			}
			Apply();
		}

		private void Apply()
		{
			for (int k = 0; k < translatedValues.Length; k++)
			{
				translatedValues[k] = k * spacing + _offset;
			}
		}
	}
}
