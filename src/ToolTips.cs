/*
 * A tooltip panel that shows either an ability card with a tutorial animation or a consumable
 * card. Activating the panel runs OnEnable, which hides both cards and any animator before the
 * show method turns on what it needs. Closing by touch or by the back button hides the panel and
 * fires a callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ToolTips : MonoBehaviour
{
    public AbilityContainer abilityContainer;
    public ConsumableContainer consumableContainer;
    public ScreenHelper screenHelper;
    public RectTransform moviesContainer;
    public AbilityTutorialAnimator[] abilityAnimatorPrefabs;
    public Action onDismissOneShot;
    Dictionary<AbilityType, AbilityTutorialAnimator> abilityAnimators;
    AbilityTutorialAnimator activeAbilityAnimator;
    void Awake() {
        abilityAnimators = new Dictionary<AbilityType, AbilityTutorialAnimator>();
    }
    void Start()
    {
        screenHelper.onBackButton += OnBackButton;
    }
    void OnEnable()
    {
        abilityContainer.gameObject.SetActive(false);
        consumableContainer.gameObject.SetActive(false);
        DeactivateActiveAbilityAnimator();
    }
    private void DeactivateActiveAbilityAnimator()
    {
        // The animator is only hidden, not destroyed.
        if (activeAbilityAnimator) activeAbilityAnimator.gameObject.SetActive(false);
        activeAbilityAnimator = null;
    }
    private AbilityTutorialAnimator InstantiatePrefabForAbility(AbilityType type)
    {
        // The first prefab whose abilityType matches is cloned under moviesContainer without
        // keeping its world position, then centred there. No match returns null, and ShowToolTip
        // then skips activating it.
        for (int i=0; i < abilityAnimatorPrefabs.Length; ++i) {
            var animator = abilityAnimatorPrefabs[i];
            if (animator.abilityType == type) {
                var obj = Instantiate(animator.gameObject);
                obj.transform.SetParent(moviesContainer.transform, false);
                obj.transform.localPosition = Vector3.zero;
                var ret = obj.GetComponent<AbilityTutorialAnimator>();
                return ret;
            }
        }
        return null;
    }
    public void ShowToolTip(AbilityDef adef, WrestlerDef wdef)
    {
        gameObject.SetActive(true);
        abilityContainer.gameObject.SetActive(true);
        consumableContainer.gameObject.SetActive(false);
        abilityContainer.SetAbility(adef, wdef, -1);
        DeactivateActiveAbilityAnimator(); 
        // When abilityAnimators has no entry for this type, an animator is cloned from the prefabs
        // and the tutorial gate for that ability type is cleared.
        if (!abilityAnimators.TryGetValue(adef.type, out activeAbilityAnimator)) {
            activeAbilityAnimator = InstantiatePrefabForAbility(adef.type);
            var tt = MetaTutorial.GateForAbility(adef.type);
            MetaGame.tutorial.ClearGate(tt);
        }
        if (activeAbilityAnimator) activeAbilityAnimator.gameObject.SetActive(true);
    }

    public void ShowToolTip(ConsumableDef cdef, WrestlerDef wdef)
    {
        gameObject.SetActive(true);
        abilityContainer.gameObject.SetActive(false);
        consumableContainer.gameObject.SetActive(true);
        consumableContainer.SetConsumable(cdef);
    }

    public void OnCloseAreaTouched()
    {
        gameObject.SetActive(false);
        if (onDismissOneShot != null) {
            onDismissOneShot();
            // The callback is cleared after the call so it runs only once; a new callback assigned
            // during the call is cleared too.
            onDismissOneShot = null;
        }
    }

    void OnBackButton()
    {
        OnCloseAreaTouched();
    }

    public bool IsShowingTip()
    {
        // activeInHierarchy also reports false when a parent is inactive.
        return gameObject.activeInHierarchy;
    }
}
