/*
 * Moves a pooled person figure back and forth along a route of waypoints and keeps its lifetime
 * according to its type. The Type setter resets the lifetime and configures the animator, collider
 * radius and color. setup starts movement, with an optional fixed lifetime. Update counts the
 * lifetime down and calls manDestroy when it runs out, except for the virus type, which reloadTTl
 * switches between visible and hidden phases. Update also moves the figure toward its current
 * target and calls manEndPath at the route's last waypoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LevelViews;

public class Man: MonoBehaviour
{
    private TypeMan type;
    public List<List<GameObject>> marshrutes;
    public List<GameObject> currentMarshrute;
    private Vector3 currentEndPos;
    protected float ttl;
    public int indexPath;
    public int addNumber;
    float moveSpeed = 0.5f;
    float radius = 0.17f;
    private bool isSetuped;

    public ManDestroy manDestroy;
    /// <summary>
    /// Raised on reaching the route's last waypoint; OnEnable clears it, so a reused figure keeps
    /// no earlier listener.
    /// </summary>
    public ManDestroy manEndPath;
    public ManEndAnimation manEndAnimation;
    CircleCollider2D currentCollider;

    public bool isPaused;

    public bool isActiveVirus
    {
        get
        {
            return gameObject.GetComponent<SpriteRenderer>().enabled;
        }
    }

    public TypeMan Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
            // The lifetime is reset first; healthing then overrides it with 8 seconds.
            reloadTTl();

            GetComponent<Animator>().enabled = true;

            if (currentCollider == null)
            {
                currentCollider = GetComponent<CircleCollider2D>();
            }
            // Default hit radius is 0.2; processing and healthing figures get 1.6.
            currentCollider.radius = 0.2f;
            if (type == TypeMan.processingInfecting)
            {
                GetComponent<Animator>().SetBool("isProcessing", true);
                currentCollider.radius = 1.6f;
            }
            else if (type == TypeMan.normal)
            {
                GetComponent<Animator>().enabled = false;
            }
            else if (type == TypeMan.healthing)
            {
                GetComponent<Animator>().SetBool("isHealthing", true);
                currentCollider.radius = 1.6f;

                ttl = 8f;
            }

            // Orange for virus, red for healthing, blue for every other type, normal included.
            if (type == TypeMan.virus)
            {
                GetComponent<SpriteRenderer>().color = Colors.ManOrangeVirus;
                GetComponent<Animator>().enabled = false;
            }
            else if (type == TypeMan.healthing)
            {
                GetComponent<SpriteRenderer>().color = Colors.ManRedHealth;
            }
            else
            {
                GetComponent<SpriteRenderer>().color = Colors.ManBlueInfected;
            }
        }
    }

    // Runs when the figure is created, before the pool hands it out and its type and setup set
    // the lifetime; Start would run later and overwrite that lifetime.
    void Awake()
    {
        ttl = UnityEngine.Random.Range(8f, 10f);
        currentCollider = GetComponent<CircleCollider2D>();
    }

    void OnEnable()
    {
        manEndPath = null;
    }

    public virtual void setup(float manualTtl = -1)
    {
        isSetuped = true;
        updateEndedCoordinates();

        // Only a positive manualTtl overrides; the default -1 keeps the current lifetime.
        if (manualTtl > 0)
        {
            ttl = manualTtl;
        }
    }

    protected virtual void updateEndedCoordinates()
    {
        // Reverses at either end. On a 4-point route moving forward, index 3 flips addNumber to -1
        // and the next target is 2. At index 0 moving back it flips to 1 and the next target is 1.
        if ( indexPath == 0 && addNumber == -1)
        {
            addNumber = 1;
        }

        if (indexPath == currentMarshrute.Count - 1 && addNumber == 1)
        {
            addNumber = -1;
        }

        indexPath += addNumber;
        // The target is the waypoint plus a random offset of up to 0.17 in x and y.
        currentEndPos = currentMarshrute[indexPath].transform.position 
            + new Vector3(UnityEngine.Random.Range(-radius, radius), UnityEngine.Random.Range(-radius, radius), 0f);
    }

    void reloadTTl()
    {
        if (type != TypeMan.virus)
        {
            ttl = UnityEngine.Random.Range(4f, 6f);
        }
        else
        {
            // A visible virus figure is hidden for the inactive time. A hidden one reappears at a
            // random waypoint of a random route, moving in a random direction, and stays visible
            // for the active time.
            if (isActiveVirus)
            {
                ttl = Models.Level.CurrentLevel.timeInactiveVirusPhone;
                gameObject.GetComponent<SpriteRenderer>().enabled = false;
            }
            else
            {
                ttl = Models.Level.CurrentLevel.timeActiveVirusPhone;

                int firstMarshrute = UnityEngine.Random.Range(0, marshrutes.Count);
                currentMarshrute = marshrutes[firstMarshrute];
                addNumber = (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);
                indexPath = UnityEngine.Random.Range(0, currentMarshrute.Count);
                transform.position = currentMarshrute[indexPath].transform.position;
                // Picks the next waypoint from the random start so the figure begins moving.
                updateEndedCoordinates();

                gameObject.GetComponent<SpriteRenderer>().enabled = true;
            }
        }
    }

    void Update()
    {
        if (isPaused == true || gameObject.activeInHierarchy == false)
        {
            return;
        }

        // The lifetime counts down even before setup, but movement starts only after it.
        ttl -= Time.deltaTime;
        if (ttl <= 0)
        {
            if (type == TypeMan.virus)
            {
                reloadTTl();
            }
            else
            {
                 manDestroy(this);
            }
        }

        if (isSetuped == false)
        {
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, currentEndPos, moveSpeed * Time.deltaTime);

        // MoveTowards lands exactly on the target, so this equality holds once it is reached.
        if (transform.position == currentEndPos)
        {
            // manEndPath fires only when the reached target is the last waypoint; reaching index 0
            // on the way back does not fire it.
            if (indexPath == currentMarshrute.Count - 1)
            {
                if (manEndPath != null)
                {
                    manEndPath(this);
                }
            }

            updateEndedCoordinates();
        }
    }

    public void bluetoothInfecting()
    {
        GetComponent<Animator>().SetBool("isBluetooth", true);
    }

    public void networkInfecting()
    {
        GetComponent<Animator>().SetBool("isNetwork", true);
    }

    void endHealthingAnimation()
    {
        manDestroy(this);
    }

    void endAnimation()
    {
        manEndAnimation(this);
    }
}

/// <summary>
/// The Type setter gives inactive only the default radius and the blue color.
/// </summary>
public enum TypeMan
{
    normal, infected, virus, processingInfecting, healthing, inactive
}

/// <summary>
/// Callback shape used by both manDestroy and manEndPath.
/// </summary>
public delegate void ManDestroy(Man man);

public delegate void ManEndAnimation(Man man);
