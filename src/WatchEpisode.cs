/*
 * Animates a drop-down of link buttons under this object and opens the matching video link when
 * one is tapped. handleDropDown sets target positions and a state. Update moves the buttons toward
 * those targets with growing speed until all arrive. The states are closed 0, opening 1, open 2
 * and closing 3.
 */
using UnityEngine;
using System.Collections.Generic;

public class WatchEpisode : MonoBehaviour
{
    public GameObject[] buttons;
    private Vector3[] buttonPosArr;

    void Start()
    {
        // Allocated in Start, so handleDropDown must not run before Start.
        buttonPosArr = new Vector3[buttons.Length];
    }

    float speed;
    public int state;

    float velocity = 0.1f;

    int s_opening = 1;
    int s_open = 2;
    int s_closing = 3;
    public int s_closed = 0;

    public void handleDropDown()
    {
        if (state == s_closed)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetActive(true);
                buttons[i].transform.position = this.transform.position;

                // Stacks each button below this object, one height apart plus 5 percent: with
                // height 1 and y 0, the targets are -1.05, -2.10 and -3.15.
                buttonPosArr[i] = Util.AssignVecY(this.transform.position, this.transform.position.y - (this.renderer.bounds.size.y * (i + 1) * 1.05f));
                buttonPosArr[i].z = -0.05f;
            }

            state = s_opening;
        }
        else
        {
            // From any state but closed, every button heads back to this object's position.
            for (int i = 0; i < buttons.Length; i++)
            {
                buttonPosArr[i] = this.transform.position;
            }

            state = s_closing;
        }


        // Speed restarts at 0 so each movement accelerates from rest.
        speed = 0;
    }

    public void handleTouch(RaycastHit hit, List<LocationMeta> locations)
    {
        bool hitFound = false;
        Debug.Log("handleTouch");
        for (int i = 0; i < buttons.Length; i++)
        {
            Debug.Log(buttons[i].name + " " + hit.transform.gameObject.name);
            if (buttons[i].name == hit.transform.gameObject.name)
            {
                hitFound = true;
                Debug.Log("hitFound");
                if (buttons[i].name.Contains("Amazon"))
                {
                    // Every link comes from the first sublocation of the first location, so
                    // locations must hold at least one of each.
                    Application.OpenURL(locations[0].subLocations[0].v_amazonURL);
                }
                else if (buttons[i].name.Contains("Google"))
                {
                    Application.OpenURL(locations[0].subLocations[0].v_googleURL);
                }
                else if (buttons[i].name.Contains("Itunes"))
                {
                    Application.OpenURL(locations[0].subLocations[0].v_itunesURL);
                }
                else
                {
                    Application.OpenURL( locations[0].subLocations[0].v_showtimeURL);
                }
            }
        }

        // A tap that hits none of the buttons toggles the menu open or closed.
        if (Util.tapPressed && !hitFound)
        {
            this.handleDropDown();
        }
    }

    void Update()
    {
        bool stopped = true;
        if ((state == s_opening || state == s_closing))
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                // speed is the most distance moved this frame. It grows by 0.1 per second while
                // buttons are moving, so after one second each step is about 0.1 units.
                buttons[i].transform.position = Vector3.MoveTowards(buttons[i].transform.position, buttonPosArr[i], speed);
                if (buttons[i].transform.position != buttonPosArr[i])
                {
                    stopped = false;
                }
            }

            if (stopped)
            {
                if (state == s_closing)
                {
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        // Buttons are hidden only after the closing move has finished.
                        buttons[i].SetActive(false);
                    }
                    state = s_closed;
                }
                else
                {
                    state = s_open;
                }
            }
            else
            {
                speed += velocity * Time.deltaTime;
            }
        }
    }
}
