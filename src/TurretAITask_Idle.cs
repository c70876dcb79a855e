/*
 * Sweeps a rotating turret 30 either side of its idle rotation while it has nothing to do;
 * non-rotating turrets just stay idle. ProcessScanning alternates between waiting and sweeping. A
 * wait lasts scanTime, which is rolled once between 3 and 6 seconds. After the wait the direction
 * flips and a new target rotation is set, and reaching that rotation starts the next wait.
 */
using UnityEngine;

public class TurretAITask_Idle : EntityAITask
{
    private Turret turret;
    private bool isScanning;
    
    private bool scanDirectionIsLeft;
    private float nextScanPass;
    private float scanTime;
    
    public TurretAITask_Idle(EntityAI ai) : base(ai)
    {
        taskType = TurretAITask.turretIdle;
        turret = ai.entity as Turret;
        
        permanentTask = true;

        scanDirectionIsLeft = Utils.FlipCoin(0.5f);
        scanTime = Random.Range(3f, 6f);
        nextScanPass = Time.time + scanTime;
        
        if (turret == null)
        {
            flaggedForDeletion = true;
        }
    }

    public override string GetDescription() => "Scanning";

    public override bool Process()
    {
        if (turret.rotative)
        {
            ProcessScanning();
        }

        return true;
    }

    private void ProcessScanning()
    {
        // Returns early while a sweep hasn't reached its rotation, or while a wait hasn't expired.
        // For example, with scanTime 4, a wait started at t = 10 ends at t = 14.
        if (isScanning && !turret.reachedTargetRotation || !isScanning && Time.time < nextScanPass)
        {
            return;
        }

        isScanning = !isScanning;

        if (!isScanning)
        {
            nextScanPass = Time.time + scanTime;
        }
        else
        {
            // Flipped before each sweep so sweeps alternate sides. The first sweep goes opposite
            // to the initial coin flip.
            scanDirectionIsLeft = !scanDirectionIsLeft;

            if (scanDirectionIsLeft)
            {
                turret.SetTargetRotation(turret.idleRotation - 30);
            }
            else
            {
                turret.SetTargetRotation(turret.idleRotation + 30);
            }
        }
    }
}
