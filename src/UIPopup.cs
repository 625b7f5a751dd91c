/*
 * Base class for animated popups. Show sets the show or hide animator trigger and then notifies
 * subclasses through OnShow, and the escape key hides the popup. When the close animation ends,
 * the object is deactivated unless a subclass overrides that step.
 */
using UnityEngine;

public class UIPopup : MonoBehaviour
{
	void Start()
	{
    }

	void Update()
	{
		if (Input.GetKeyDown("escape"))
        {
            Show(false);
		}
    }

    protected virtual void OnShow(bool show) {
    }

    public void Show(bool show)
    {
        Animator animator = GetComponent<Animator>();

        if (show)
        {
            gameObject.SetActive(true);
            animator.SetTrigger("show");
        }
        else
        {
            // An inactive popup gets no hide trigger, but OnShow is still called.
            if (gameObject.activeSelf)
                animator.SetTrigger("hide");
        }

        OnShow(show);
    }

    public void OnClose()
    {
        Show(false);
    }

    // modal window를 처리하기 위해서 필요함.
    public virtual void OnCloseAnimationEnd() {
        gameObject.SetActive(false);
    }
}
