/*
 * Draws the predicted path of a human holder's planned fling as a Vectrosity line.
 * ForesightContext builds one VectorLine per holder, redraws it whenever the planned fling
 * changes, and hides it on fling or fling cancel. The path length comes from the active bump
 * attack's travel estimate and its shape from the wrestler's path calculation. A path longer than
 * maxDistance is clipped and ends in an arrow cap; otherwise its last segment takes stopColor.
 * While the line is active its texture scrolls to animate the dashes.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class Foresight : Ability
{

    #region exposed to rulebook editor

    public DamageAoE attack;
    public Material lineMaterial;
    public Material arrowMaterial;
    public Texture2D arrowTexture;
    public Color normalColor, stopColor;
    public Joins lineJoins = Joins.Weld;
    public float maxDistance = 1000;
    /// <summary>
    /// Passed to CalculatePath as the number of collisions the drawn path follows.
    /// </summary>
    public int maxCollisions = 2;
    public float lineThickness = 5, textureScale = 1;
    public float headSize = 12;
    public bool continuousTexture = true;
    public float dashMovementSpeed = 2;

    #endregion

    public override AbilityType AbilityType
    {
        get
        {
            return AbilityType.Foresight;
        }
    }

    protected override Context InitialiseDerived (Wrestler wrestler)
    {
        var context = new ForesightContext (this, wrestler);
        return context;
    }

    public override bool HasBumpEffect
    {
        get
        {
            return false;
        }
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 0;
    }

    public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 0;
    }

    /// <summary>
    /// Static, so the arrow end cap is registered only once for all Foresight contexts, with the
    /// arrow material and texture of the first ability to create one.
    /// </summary>
    private static bool endCapSetUp = false;
    private const string capName = "Foresight-Arrow";

    public class ForesightContext : DerivedContext<Foresight>
    {
        public VectorLine line;
        private float dpiAdjustment;

        public ForesightContext (Foresight ability, Wrestler abilityHolder) : base (ability, abilityHolder)
        {
            if (!endCapSetUp) {
                endCapSetUp = true;
                VectorLine.SetEndCap (capName, EndCap.Back, ability.arrowMaterial, 0, ability.arrowTexture);
            }

            // Scales widths with screen DPI: at 250 dpi the factor is 2, so a lineThickness of 5
            // draws 10 wide.
            dpiAdjustment = Screen.dpi * .008f;

            line = new VectorLine ("ForesightVisualiser", new List<Vector3> (), ability.lineMaterial, 
                ability.lineThickness * dpiAdjustment, LineType.Continuous, ability.lineJoins);

            line.material = ability.lineMaterial;
            line.continuousTexture = ability.continuousTexture;
            line.textureScale = ability.textureScale;
            line.smoothColor = true;
            line.active = false;

            // Only human holders subscribe, so AI holders never show the path.
            if (!abilityHolder.isAI) {
                abilityHolder.onPlannedFlingChanged += ShowPathForFlingVector;
            }

            abilityHolder.onFling += (Wrestler w, Vector2 v, bool isRemoteEcho) => {
                if (line != null) {
                    line.active = false;
                }
            };

            abilityHolder.onFlingCancel += () => {
                if (line != null) {
                    line.active = false;
                }
            };
            
        }

        public void ShowPathForFlingVector (Vector2 v)
        {
            var idx = 0;
            // Only attacks implementing IRegularBumpAttack can estimate travel; for others the
            // method returns and the line is left as it was.
            var trajectoryAttack = abilityHolder.activeBumpAttack as IRegularBumpAttack;
            if (trajectoryAttack == null) {
                return;
            }

            line.active = true;
            // Scrolls the texture offset from Time.time until the line becomes inactive; at speed
            // 2 and time 1.3 the offset is -2.6 % 1 = -0.6.
            EventUtils.CallUntilFalse (() => {
                if (!line.active) {
                    return false;
                }
                line.textureOffset = -Time.time * derivedAbility.dashMovementSpeed % 1;
                return true;
            });

            var distance = trajectoryAttack.EstimateTravelDistance (abilityHolder, v);
            var maxDrawName = distance;
            var arrow = false;
            // Example: an estimate of 1500 with maxDistance 1000 draws 1000 and adds the arrow.
            if (maxDrawName > derivedAbility.maxDistance) {
                maxDrawName = derivedAbility.maxDistance;
                arrow = true;
            }

            line.points3.Clear ();
            // The path is calculated opposite to the fling vector.
            abilityHolder.CalculatePath (-v.normalized, maxDrawName, derivedAbility.maxCollisions, 
                ( startPt,  endPt,  collider,  w) => {

                // The first point is pushed out from the start by the holder's radius, so the line
                // begins at the puck's edge rather than its centre.
                if (idx == 0) {
                    line.points3.Add (startPt + (endPt - startPt).normalized * abilityHolder.radius);
                }
                line.points3.Add (endPt);
                // Each segment gets its colour and width as its end point is added; after the loop
                // idx equals the segment count and points3 holds idx + 1 points.
                line.SetColor (derivedAbility.normalColor, idx);
                line.SetWidth (derivedAbility.lineThickness * dpiAdjustment, idx);
                idx++;
            });
            if (arrow) {
                line.SetWidth (derivedAbility.lineThickness * dpiAdjustment, idx);
                // points3[idx] is the last path point; this adds a point one unit further along
                // the last segment as a short final piece for the end cap.
                line.points3.Add (line.points3 [idx] + (line.points3 [idx] - line.points3 [idx - 1]).normalized * 1);
                line.endCap = capName;
                if (line.points3.Count > idx) {
                    try {
                        line.SetWidth (derivedAbility.headSize * dpiAdjustment, idx);
                        line.SetColor (derivedAbility.normalColor, idx);
                        line.SetWidth (derivedAbility.headSize * dpiAdjustment, idx);
                        line.SetColor (derivedAbility.normalColor, idx);
                    } catch (System.IndexOutOfRangeException) {
                        // Sometimes we set the end cone one too many
                    }
                }
            } else {
                // An unclipped path tints its final segment with stopColor and drops the arrow
                // cap.
                line.SetColor (derivedAbility.stopColor, idx - 1);
                line.endCap = null;
            }
            line.Draw ();
        }
    }
}
