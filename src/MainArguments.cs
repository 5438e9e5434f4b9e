using Zenject;
using UnityEngine;

/** 
 * Typesafe data-arguments to the current MainScene instance
 * Currently only informs about when all MVC's are setup and can start barbequing
 */
public class MainArguments 
{
	public TransitionAnimator Transition;

	public void MainLoaded ()
	{
		if( Transition != null) {
			Transition.EndTransition();
		}
		Debuggable.debug( this, "Main loaded");
	}
}
