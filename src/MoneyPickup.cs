/*
 * A cash pickup that adds amount to the round's earnings only when a non-AI wrestler collects it.
 * It then shows the money particles and hides its image and collider.
 */
using UnityEngine;

class MoneyPickup : Pickup, IPickup
{

    public ParticleSystem money;
    public int amount = 1000;
    
    void Awake()
    {
        // The particles stay hidden until the pickup is collected.
        money.gameObject.SetActive(false);
    }

    protected override void CheckPickup(Collider2D other)
    {
        CheckPickup(other, w => {
            //i.e. the player
            if(!w.isAI) {
                MetaGame.round.earnedCash += amount;
                Arena.instance.UpdateEarnedCash();

                money.gameObject.SetActive(true);
                GetComponent<UnityEngine.UI.Image>().enabled = false;
                GetComponent<Collider2D>().enabled = false;
            }
        });
    }

    bool IPickup.DestroyBetweenRounds { get { return DestroyBetweenRounds; } }

}
