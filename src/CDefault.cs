/*
 * Animates a stand-alone character through its own Animator. MovementSpeed drives walking and
 * idling. Cry sets IsCrying, plays the wrong-wear particles and plays the cry sound. Die stops
 * movement and sets IsDead. The components and the audio manager are fetched in Awake, so these
 * calls need Awake to have run first.
 */
using UnityEngine;

public class CDefault : MonoBehaviour
{
    private Animator _animator;
    private AudioManager _audioManager;
    private AudioSource _audioSource;

    [SerializeField] private ParticleSystem _wrongWearParticles;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _audioManager = Singleton<AudioManager>.Instance;
        _audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        Idle();
    }

    public void Idle()
    {
        _animator.SetFloat("MovementSpeed", 0);
    }

    public void Cry()
    {
        _animator.SetBool("IsCrying", true);
        _wrongWearParticles.Play();
        PlayWrongWearSFX();
    }

    public void PlayWrongWearSFX()
    {
        _audioManager.PlaySFX(AudioKey.MinionCry, _audioSource);
    }

    public void Move(float speed)
    {
        _animator.SetFloat("MovementSpeed", speed);
    }

    public void Die()
    {
        _animator.SetFloat("MovementSpeed", 0);
        _animator.SetBool("IsDead", true);
    }
}
