using UnityEngine;

public class WindowManager : MonoBehaviour {
    public GameObject scoreBoard;

    // Update is called once per frame
    void Update () {
        //Flip btw off/on when press 'TAB' key
	    if(Input.GetKeyDown(KeyCode.Tab)){
            // Tab flips visibility no matter what other code has set.
            scoreBoard.SetActive(!scoreBoard.activeSelf);
        }
	}
}
