/*
 * Contract for scene objects that can be beamed, exposing their beam state, transform, weight,
 * objective type and a settable coroutine slot.
 */
using UnityEngine;

public interface BeamableObject {
	bool IsGettingBeamed {
		get;
		set;
	}
    
	Transform MyTransform {
		get;
	}
    
    float Weight {
        get;
    }

    StageObjectiveType ObjectiveType {
        get;
        set;
    }

    Coroutine Coroutine_GettingBeamed {
        get;
        set;
    }
    
    bool IsInteractable();
    void GettingBeamed();
	void StoppedGettingBeamed();
    void DestroyObject();
}
