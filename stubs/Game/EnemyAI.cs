// Stand-in for the game's EnemyAI base class: the AI interval, the search that walks the AI
// nodes, targeting, line of sight, flight nodes, ownership, hits and death.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class AISearchRoutine
{
    public bool inProgress;
    public List<GameObject> unsearchedNodes = new();
}

public class EnemyAI : NetworkBehaviour
{
    public NavMeshAgent agent;
    public Animator creatureAnimator;
    public AudioSource creatureVoice;
    public AudioSource creatureSFX;
    public SkinnedMeshRenderer[] skinnedMeshRenderers = new SkinnedMeshRenderer[0];
    public Transform eye;
    public AudioClip dieSFX;
    public int enemyHP = 3;
    public bool isEnemyDead;
    public PlayerControllerB targetPlayer;
    public AISearchRoutine currentSearch;
    public Coroutine searchCoroutine;
    public Transform targetNode;
    public int currentBehaviourStateIndex;
    public float stunNormalizedTimer;
    public float mostOptimalDistance;
    public float tempDist;
    public float AIIntervalTime = 0.2f;
    public GameObject[] allAINodes = new GameObject[0];
    public int thisEnemyIndex;
    public bool gotFarthestNodeAsync;
    public Vector3 destination;
    public bool moveTowardsDestination;
    float updateDestinationInterval;

    // The layers that block sight: Default, where the level's walls and cover are.
    const int SightBlockingMask = 1;

    public virtual void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        allAINodes = GameObject.FindGameObjectsWithTag("AINode");
        thisEnemyIndex = RoundManager.Instance.numberOfEnemiesInScene++;
    }

    /// <summary>Calls DoAIInterval every AIIntervalTime, on the owner, while alive.</summary>
    public virtual void Update()
    {
        if (isEnemyDead || !IsOwner) return;
        updateDestinationInterval -= Time.deltaTime;
        if (updateDestinationInterval > 0) return;
        updateDestinationInterval = AIIntervalTime;
        DoAIInterval();
    }

    public virtual void DoAIInterval()
    {
        if (moveTowardsDestination) agent.SetDestination(destination);
    }

    public bool SetDestinationToPosition(Vector3 position, bool checkForPath = false)
    {
        moveTowardsDestination = true;
        destination = position;
        return true;
    }

    public void StartSearch(Vector3 startOfSearch, AISearchRoutine newSearch = null)
    {
        StopSearch(currentSearch);
        currentSearch = newSearch ?? new AISearchRoutine();
        currentSearch.inProgress = true;
        searchCoroutine = StartCoroutine(Search(currentSearch));
    }

    /// <summary>Walks to the nearest unsearched AI node, then the next, starting over once all are searched.</summary>
    IEnumerator Search(AISearchRoutine search)
    {
        while (search.inProgress)
        {
            if (search.unsearchedNodes.Count == 0) search.unsearchedNodes.AddRange(allAINodes);
            if (search.unsearchedNodes.Count == 0)
            {
                yield return null;
                continue;
            }
            var node = search.unsearchedNodes.OrderBy(n => Vector3.Distance(transform.position, n.transform.position)).First();
            search.unsearchedNodes.Remove(node);
            SetDestinationToPosition(node.transform.position);
            for (float t = 0; search.inProgress && t < 10f && Vector3.Distance(transform.position, node.transform.position) > 1f; t += Time.deltaTime)
                yield return null;
        }
    }

    public void StopSearch(AISearchRoutine search, bool clear = true)
    {
        if (search == null) return;
        search.inProgress = false;
        if (clear) search.unsearchedNodes.Clear();
        if (searchCoroutine != null) StopCoroutine(searchCoroutine);
    }

    /// <summary>
    /// Targets the nearest living player, seen within the view width when sight is asked for; the
    /// current target is kept unless another is nearer by more than bufferDistance.
    /// </summary>
    public bool TargetClosestPlayer(float bufferDistance = 1.5f, bool requireLineOfSight = false, float viewWidth = 70f, bool includeDeadPlayers = false, bool onlyInsideFactory = false, bool checkForLOS = false)
    {
        var previousTarget = targetPlayer;
        float previousDistance = float.MaxValue;
        targetPlayer = null;
        mostOptimalDistance = 2000f;
        foreach (var player in StartOfRound.Instance.allPlayerScripts)
        {
            if ((player.isPlayerDead && !includeDeadPlayers) || (onlyInsideFactory && !player.isInsideFactory)) continue;
            if ((requireLineOfSight || checkForLOS) && !CheckLineOfSightForPosition(player.gameplayCamera.transform.position, viewWidth)) continue;
            tempDist = Vector3.Distance(transform.position, player.transform.position);
            if (player == previousTarget) previousDistance = tempDist;
            if (tempDist < mostOptimalDistance)
            {
                mostOptimalDistance = tempDist;
                targetPlayer = player;
            }
        }
        if (targetPlayer != null && previousDistance - mostOptimalDistance < bufferDistance) targetPlayer = previousTarget;
        return targetPlayer != null;
    }

    /// <summary>Whether the position is within range and the view width from the eye, with no wall between.</summary>
    public bool CheckLineOfSightForPosition(Vector3 objectPosition, float width = 45f, int range = 60)
    {
        Transform from = eye != null ? eye : transform;
        Vector3 toPosition = objectPosition - from.position;
        if (toPosition.magnitude > range || Vector3.Angle(from.forward, toPosition) > width / 2) return false;
        return !Physics.Linecast(from.position, objectPosition, out _, SightBlockingMask, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// The AI node farthest from the position, past the first offset ones, out of its sight when
    /// asked (the farthest of all when none is hidden).
    /// </summary>
    public Transform ChooseFarthestNodeFromPosition(Vector3 pos, bool avoidLineOfSight = false, int offset = 0, bool doAsync = false, int maxAsyncIterations = 50)
    {
        var nodes = allAINodes.Where(n => n != null).OrderByDescending(n => Vector3.Distance(pos, n.transform.position)).Skip(offset).ToList();
        var hidden = nodes.FirstOrDefault(n => !avoidLineOfSight || Physics.Linecast(pos, n.transform.position, out _, SightBlockingMask, QueryTriggerInteraction.Ignore));
        if (doAsync) gotFarthestNodeAsync = true;
        return (hidden ?? nodes.FirstOrDefault())?.transform;
    }

    public void ChangeOwnershipOfEnemy(ulong newOwnerClientId) => NetworkObject.ChangeOwnership(newOwnerClientId);

    public virtual void OnCollideWithPlayer(Collider other)
    {
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        StopSearch(currentSearch);
        if (agent != null) agent.enabled = false;
        if (destroy) Destroy(gameObject);
    }

    public void KillEnemyOnOwnerClient()
    {
        if (IsOwner) KillEnemy();
    }

    /// <summary>The local living player on that collider, else null.</summary>
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other)
    {
        var player = other.GetComponent<PlayerControllerB>();
        if (isEnemyDead || player == null || player != GameNetworkManager.Instance.localPlayerController || player.isPlayerDead) return null;
        return player;
    }
}
