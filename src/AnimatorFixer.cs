/*
 * Steps the attached Animator by one frame's delta each time the object is enabled.
 */
using UnityEngine;
 
namespace Galnefen
{
	public class AnimatorFixer : MonoBehaviour
    {
        private void OnEnable() {
            GetComponent<Animator>().Update(Time.deltaTime);
        }
    }
}
