// Stand-in for the Unity engine (UnityEngine): not the engine, only what this game's code calls.
namespace UnityEngine {
  public class Object {
  }
}
