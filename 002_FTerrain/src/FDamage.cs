using UnityEngine;

/// <summary>
/// The FDamage class encapsulates information about a shot, including
/// the amount of damage and the player whom produce it.
/// </summary>
[System.Serializable]
public class FDamage: FNetPacket
{
	// Variables :
	public FDamageType type; // the damage type
	[HideInInspector]public int playerId; // the player Id
	public float damage; // the amount damange
	[HideInInspector]public Vector3 hitPoint; // the hitpoint
	[HideInInspector]public Vector3 hitForce; // the hit force

	/// <summary>
	/// Initializes a new instance of the <see cref="FDamage"/> class.
	/// </summary>
	public FDamage()
	{
		type = FDamageType.Generic;
		// -2 marks "no owner"; the Owner setter writes the same value when given null, so default
		// and cleared records match.
		playerId = -2;
		damage = 0;
		hitPoint = Vector3.zero;
		hitForce = Vector3.zero;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="FDamage"/> class.
	/// </summary>
	/// <param name='dmg'>The amount of damage</param>
	public FDamage(float dmg) : this()
	{
		damage = dmg;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="FDamage"/> class.
	/// </summary>
	/// <param name='dmg'>The amount of damage</param>
	/// <param name='hitPos'>The hit world point</param>
	/// <param name='hitDirMag'>The hit world direction and its magnitude</param>
	public FDamage(float dmg, Vector3 hitPos, Vector3 hitDirMag) : this(dmg)
	{
		hitPoint = hitPos;
		hitForce = hitDirMag;
	}

	public FPlayer Owner // the FPlayer who produce this damage
	{
		// Looked up on every read from playerId, so a record copied or received over the network
		// resolves to the local FPlayer with that id.
		get { return GameController.PlayerById(playerId); }
		set { playerId = (value != null) ? value.id : -2; }
	}

	/// <summary>
	/// Lets the packet base build a blank FDamage, which Copy or Unserialize then fills.
	/// </summary>
	protected override FNetPacket CreateInstance()
	{
		return new FDamage();
	}

	public override void Copy(FNetPacket other)
	{
		base.Copy(other);
		
		// A packet of another type copies only the base fields and leaves these untouched.
		FDamage otherAsFDamage = other as FDamage;
		if (otherAsFDamage != null)
		{
			type = otherAsFDamage.type;
			playerId = otherAsFDamage.playerId;
			damage = otherAsFDamage.damage;
			hitPoint = otherAsFDamage.hitPoint;
			hitForce = otherAsFDamage.hitForce;
		}
	}

	/// <summary>
	/// Must match what Serialize writes: base plus 4 (type as int) + 4 (playerId) + 4 (damage) + 12
	/// + 12 (two Vector3) = base + 36 bytes.
	/// </summary>
	public override int SerializedLength 
	{
		get
		{
			int length = base.SerializedLength;
			{
				length += sizeof(int); // 4
				length += sizeof(int); // 4
				length += sizeof(float); // 4
				length += (sizeof(float) * 3); // 12
				length += (sizeof(float) * 3); // 12
			}
			return length;
		}
	}

	public override void Serialize(RawBuffer packet)
	{
		base.Serialize(packet);
		
		// Field order here is the wire format; Unserialize reads in exactly this order, so change
		// both together.
		packet.Serialize((int)type);
		packet.Serialize(playerId);
		packet.Serialize(damage);
		packet.Serialize(hitPoint);
		packet.Serialize(hitForce);
	}

	public override void Unserialize(RawBuffer packet)
	{
		base.Unserialize(packet);
		
		// The enum goes through an int local because Unserialize takes the value by ref.
		int typeInt = (int)type;
		packet.Unserialize(ref typeInt);
		type = (FDamageType)typeInt;
		packet.Unserialize(ref playerId);
		packet.Unserialize(ref damage);
		packet.Unserialize(ref hitPoint);
		packet.Unserialize(ref hitForce);
	}

	/// <summary>
	/// Returns a <see cref="System.String"/> that represents the current <see cref="FDamage"/>.
	/// </summary>
	/// <returns>
	/// A <see cref="System.String"/> that represents the current <see cref="FDamage"/>.
	/// </returns>
	public override string ToString ()
	{
		return string.Format ("[FDamage: Owner={0}, amount={1}]", Owner, damage);
	}

    /// <summary>
    /// Returns whether this peer should apply the hit. Zero damage, a god-mode victim or a hit the
    /// game mode rejects never applies, and in those cases nothing is sent. A null victim counts as
    /// local.
    /// </summary>
    public bool CanApplyDamageTo(FPlayer victim, out bool shouldSendNetworkDamage)
    {
        shouldSendNetworkDamage = false;
        if (damage == 0) 
		{ 
			return false; 
		}        
		if (victim != null && victim.godMode) 
		{ 
			return false; 
		}
        if (GameController.gameMode != null && 
            !GameController.gameMode.ValidatesHit(this, victim))
        { 
			return false; 
		}

        return 
            CanApplyDamage((victim != null) ? victim.isNetworkLocal : true, 
            out shouldSendNetworkDamage);
    }

    /// <summary>
    /// Offline, damage always applies locally. Online, exactly one peer applies a hit and reports
    /// it: the victim's peer for scenario-player damage, the server when owner and victim are both
    /// local, otherwise the owner's peer. Every other peer returns false.
    /// </summary>
    public bool CanApplyDamage(bool victimIsNetworkLocal, out bool shouldSendNetworkDamage)
    {
        shouldSendNetworkDamage = false;
        if (FNetwork.Running)
        {
            FPlayer owner = this.Owner;
            bool ownerIsScenarioPlayer = (owner == GameController.scenarioPlayer);

            if (ownerIsScenarioPlayer)
            {
                if (victimIsNetworkLocal)
                {
                    shouldSendNetworkDamage = true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Reached only when Owner is not the scenario player, so here it must resolve to a
                // player.
                bool ownerIsNetworkLocal = owner.isNetworkLocal;
                if (victimIsNetworkLocal)
                {
                    if (ownerIsNetworkLocal)
                    {
                        if (FNetwork.IsServer)
                        {
                            shouldSendNetworkDamage = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (ownerIsNetworkLocal)
                    {
                        shouldSendNetworkDamage = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }
}
//EOF //
