using UnityEngine;
using Pathfinding;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AIPath))]  // Pour que ce script détecte les déplacements réels
public class EnemyAnimatorController : MonoBehaviour
{
    private Animator anim;
    private AIPath aiPath;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        aiPath = GetComponent<AIPath>();
    }

    private void Update()
    {
        // Exemple basé sur la vitesse AIPath (plus réaliste)
        Vector2 moveDir = aiPath.velocity;

        // Envoyer à l'Animator
        anim.SetFloat("AnimMoveX", moveDir.x);
        // Raw velocity, not normalised, so blend trees see speed as well as direction.
        anim.SetFloat("AnimMoveY", moveDir.y);
        // Zero magnitude means idle; the animator can use it to choose between idle and moving
        // states.
        anim.SetFloat("AnimMoveMagnitude", moveDir.magnitude);
    }

    // Appeler cette méthode quand l'ennemi attaque
    public void PlayAttack()
    {
        anim.SetTrigger("isAttacking");
    }

    // Appeler quand l'ennemi prend un coup
    public void PlayHit()
    {
        anim.SetTrigger("isHit");
    }
    public void PlayThrust()
{
    anim.SetTrigger("isThrusting");
}

public void PlayCast()
{
    anim.SetTrigger("isCasting");
}

}
