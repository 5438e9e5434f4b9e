/*
 * A collect particle (coin, crop, shoebox, heart) that flies along a slerp arc from one point to
 * another in the given time. On arrival it sets the hit animator's trigger (or lets the friend
 * farmers emit hearts), then goes back to its pool (inactive) or, when it was made for this one
 * flight, destroys itself. "ToUI" starts at a world point and flies to a UI point.
 */
using System;
using System.Collections;
using UnityEngine;

public class SlerpParticle : MonoBehaviour {

    public void SlerpParticlesToUI(Vector3 from, Vector3 to, float time, Animator hitAnimator, string trigger, bool returnToPool = true) {
        Fly(WorldToUI(from), to, time, () => Hit(hitAnimator, trigger), returnToPool);
    }

    public void SlerpParticlesToWorld(Vector3 from, Vector3 to, float time, Animator hitAnimator, string trigger, bool returnToPool = true) {
        Fly(from, to, time, () => Hit(hitAnimator, trigger), returnToPool);
    }

    public void SlerpParticlesFromUIToUI(Vector3 from, Vector3 to, float time, Animator hitAnimator, string trigger, bool returnToPool = true) {
        Fly(from, to, time, () => Hit(hitAnimator, trigger), returnToPool);
    }

    public void SlerpHeartParticles(Vector3 from, Vector3 to, float time, string plotName, FriendFarmerManager friendFarmers, bool returnToPool = true) {
        Fly(from, to, time, () => friendFarmers.SpawnHeartParticles(plotName), returnToPool);
    }

    // The UI camera's point that shows what the main camera shows at the world point.
    static Vector3 WorldToUI(Vector3 world) {
        var uiCamera = GameObject.Find("UI Camera");
        if (uiCamera == null || Camera.main == null) {
            return world;
        }
        return uiCamera.GetComponent<Camera>().ViewportToWorldPoint(Camera.main.WorldToViewportPoint(world));
    }

    static void Hit(Animator hitAnimator, string trigger) {
        if (hitAnimator != null) {
            hitAnimator.SetTrigger(trigger);
        }
    }

    void Fly(Vector3 from, Vector3 to, float time, Action arrived, bool returnToPool) {
        transform.position = from;
        gameObject.SetActive(true);
        StartCoroutine(Flight(from, to, time, arrived, returnToPool));
    }

    IEnumerator Flight(Vector3 from, Vector3 to, float time, Action arrived, bool returnToPool) {
        for (float elapsed = 0f; elapsed < time; elapsed += Time.deltaTime) {
            transform.position = Vector3.Slerp(from, to, elapsed / time);
            yield return null;
        }
        transform.position = to;
        arrived();
        if (returnToPool) {
            gameObject.SetActive(false);
        } else {
            Destroy(gameObject);
        }
    }
}
