/*
 * Animates the loading screen: ShowingPanel restarts a spinning image, and SetProgress slides a
 * bar image sideways.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : MyPanel <LoadingPanelElement, LoadingPanelElementEnum> {

	private Image				sliderImage;
	private RotationScript		rotationScript;

	public void ShowingPanel() {
		rotationScript.Stop();
		rotationScript.Begin();
	}

	/// <summary>
	/// Maps progress linearly onto x from -329 to -236 (a range of 93) without clamping, so 0.5
	/// gives -282.5.
	/// </summary>
	public void SetProgress(float progress) {

		float minSlider = -329.0f;
		float maxSlider = -236.0f;
		float diff = Mathf.Abs(minSlider-maxSlider);

		sliderImage.transform.localPosition = new Vector3(diff * progress + minSlider,
			sliderImage.transform.localPosition.y,
			sliderImage.transform.localPosition.z);
	}

	protected override void RegisterButtonCallbacks ()
	{
		sliderImage = GetImage(LoadingPanelElementEnum.I_SLIDER);
		rotationScript = GetImage(LoadingPanelElementEnum.I_VINAL).GetComponent<RotationScript>();
	}

}
