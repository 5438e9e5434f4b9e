/*
 * Each frame copies the text of another TextMesh into this object's TextMesh.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextMeshShadow : MonoBehaviour {

  public TextMesh text;
  private TextMesh shadowMesh;

  void Awake() {
    shadowMesh = GetComponent<TextMesh>();
  }

  void Update() {
    shadowMesh.text = text.text;
  }

}
