/*
 * Test interactable that logs its configured message and the name of the object that used it.
 */
using UnityEngine;

public class ConsoleInteractable : InteractableObject
{
    [SerializeField] private string message = "Console Output:";

    public override void OnInteract(GameObject interactor)
    {
        Debug.Log($"{message} Interaction detected!");
        Debug.Log($"Interactor: {interactor.name}");
    }
}
