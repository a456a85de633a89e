/*
 * Base for objects the player can use: subclasses must implement OnInteract, may override the
 * empty hover hooks, and share a configurable reach, prompt text and one-time flag exposed for the
 * interaction code.
 */
using UnityEngine;

public abstract class InteractableObject : MonoBehaviour
{
    [SerializeField] private float interactDistance = 3f;
    [SerializeField] private string promptText = "Нажмите E";
    [SerializeField] private bool oneTime = false;

    public float InteractDistance => interactDistance;
    public bool OneTime => oneTime;

    public abstract void OnInteract(GameObject interactor);

    public virtual void OnHoverStart(GameObject interactor) { }

    public virtual void OnHoverEnd(GameObject interactor) { }

    public virtual string GetPromptText() => promptText;
}
