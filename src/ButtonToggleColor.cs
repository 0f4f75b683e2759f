/*
 * Tints every graphic in target with selectedColor when the event system selects this object and
 * with deselectedColor when it deselects it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Toggle))]
public class ButtonToggleColor : MonoBehaviour, ISelectHandler, IDeselectHandler {
	private Toggle targetToggle;
 
	public MaskableGraphic[] target = new MaskableGraphic[0];
	public Color selectedColor = new Color(1, 1, 1, 1);
	public Color deselectedColor = new Color(0.5f, 0.5f, 0.5f, 1);
 
	void Awake() {
		targetToggle = gameObject.GetComponent<Toggle>();
	}
 
	public void OnSelect(BaseEventData ev) {
		foreach (var item in target) {
			// Null slots are skipped, so unassigned entries cause no error.
			if (item != null) {
				item.color = selectedColor;
			}
		}
	}
 
	public void OnDeselect(BaseEventData ev) {
		foreach (var item in target) {
			if (item != null) {
				item.color = deselectedColor;
			}
		}
	}
}
