/*
 * Models one job's settings: an ID and description, step-common integration limits, a fixed-size
 * array of per-step transit settings, and UI-side flags. The constructor allocates every transit
 * step so the array holds no null entries, and both Equals methods rely on that.
 * ECToolJobParameter.Equals compares the identity fields and the step-common fields, then hands
 * each transit slot to JobParameter_Transit.Equals. There a disabled step is equal to any other
 * disabled step, whatever its other values. The writing, rotation, label and enable flags take no
 * part in equality.
 */
using System;
using ECToolLibrary;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.Devices.Sensors;
using Windows.Media.Editing;
using Windows.Foundation;
using Windows.System.Profile;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.Networking.Proximity;
using Windows.Networking.Sockets;
using Windows.UI.Core;
using Windows.Devices.HumanInterfaceDevice;
using Windows.Storage;
using Windows.ApplicationModel.UserDataTasks;
using ECToolSetup.Pages;
using ECToolSetup.Codes;

namespace ECToolSetup.Codes
{
  /// <summary>
  /// ユーザー動作制御 (移行, 工程制御, その他) 
  /// </summary>
  public class JobParameter_Transit
  {
    /// <summary>
    /// When false, Equals ignores every other field of this step, so values left in a disabled step
    /// do not make two jobs differ.
    /// </summary>
    public bool m_bEnabled = false;
    public uint m_uMotorControlFlags = 0;
    public uint m_uStepCompleteConditionsFlags = 0;
    public uint m_uStepErrorConditionsFlags = 0;

    /// <summary>
    /// Speed is an integer, and the remaining transit values are doubles that Equals compares for
    /// exact equality.
    /// </summary>
    public uint m_uTransit_Speed = 0;
    public double m_uTransit_Soft_Start_Time = 0;
    public double m_uTransit_Slowdown_Start_Trq = 0;
    public double m_uTransit_Torque_Threshold = 0;
    public double m_uTransit_Angle_Threshold = 0;
    public double m_uTransit_Time_Threshold = 0;
    public double m_uTransit_Wait_Time = 0;
    public double m_uTransit_Torque_Lower_Err_Val = 0;
    public double m_uTransit_Torque_Upper_Err_Val = 0;
    public double m_uTransit_Angle_Lower_Err_Val = 0;
    public double m_uTransit_Angle_Upper_Err_Val = 0;
    public double m_uTransit_Time_Lower_Err_Val = 0;
    public double m_uTransit_Time_Upper_Err_Val = 0;

    /// <summary>
    /// オブジェクト同士の比較を行う
    /// </summary>
    /// <param name="IN_pObject"></param>
    /// <returns></returns>
    public override bool Equals(Object IN_pObject)
    {
      // Starts true and is ANDed with each comparison, so every field is checked and any single
      // mismatch makes the result false.
      bool blResult = true;

      // The argument must be a non-null JobParameter_Transit: the cast throws for other types, and
      // a null reference fails on the first field access.
      JobParameter_Transit objJobParameter_Transit = (JobParameter_Transit)IN_pObject;

      blResult &= this.m_bEnabled == objJobParameter_Transit.m_bEnabled;
      // Testing only this side's flag is enough, because the line above already made the result
      // false when the two flags differ. Example: two disabled steps with speeds 100 and 200 give
      // true, while the same two steps enabled give false.
      if (m_bEnabled == true)
      {
        blResult &= this.m_uMotorControlFlags == objJobParameter_Transit.m_uMotorControlFlags;
        blResult &= this.m_uStepCompleteConditionsFlags == objJobParameter_Transit.m_uStepCompleteConditionsFlags;
        blResult &= this.m_uStepErrorConditionsFlags == objJobParameter_Transit.m_uStepErrorConditionsFlags;
        blResult &= this.m_uTransit_Speed == objJobParameter_Transit.m_uTransit_Speed;
        blResult &= this.m_uTransit_Soft_Start_Time == objJobParameter_Transit.m_uTransit_Soft_Start_Time;
        blResult &= this.m_uTransit_Slowdown_Start_Trq == objJobParameter_Transit.m_uTransit_Slowdown_Start_Trq;
        blResult &= this.m_uTransit_Torque_Threshold == objJobParameter_Transit.m_uTransit_Torque_Threshold;
        blResult &= this.m_uTransit_Angle_Threshold == objJobParameter_Transit.m_uTransit_Angle_Threshold;
        blResult &= this.m_uTransit_Time_Threshold == objJobParameter_Transit.m_uTransit_Time_Threshold;
        blResult &= this.m_uTransit_Wait_Time == objJobParameter_Transit.m_uTransit_Wait_Time;
        blResult &= this.m_uTransit_Torque_Lower_Err_Val == objJobParameter_Transit.m_uTransit_Torque_Lower_Err_Val;
        blResult &= this.m_uTransit_Torque_Upper_Err_Val == objJobParameter_Transit.m_uTransit_Torque_Upper_Err_Val;
        blResult &= this.m_uTransit_Angle_Lower_Err_Val == objJobParameter_Transit.m_uTransit_Angle_Lower_Err_Val;
        blResult &= this.m_uTransit_Angle_Upper_Err_Val == objJobParameter_Transit.m_uTransit_Angle_Upper_Err_Val;
        blResult &= this.m_uTransit_Time_Lower_Err_Val == objJobParameter_Transit.m_uTransit_Time_Lower_Err_Val;
        blResult &= this.m_uTransit_Time_Upper_Err_Val == objJobParameter_Transit.m_uTransit_Time_Upper_Err_Val;
      }

      return blResult;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }

  /// <summary>
  /// Has only the five-argument constructor, which is the sole place the transit array is
  /// populated.
  /// </summary>
  public class ECToolJobParameter
  {

    private string m_strCWcounter = "";
    private string m_strDelete = "";
    /// <summary>
    /// Both enable flags default to true, and the constructor does not set them.
    /// </summary>
    private bool m_bIsCWEnabled = true;
    private bool m_bIsEnabled = true;
    private bool m_bIsForWriting = false;
    private bool m_bIsActivateNormalRotation = false;
    private bool m_bIsActivateCounterRotation = false;

    private uint m_uJobID = 0;
    private string m_strJobDescription = "";

    /// <summary>
    /// Equals compares these public fields one by one; the doubles use exact equality, so 1.0 and
    /// 0.99999 differ.
    /// </summary>
    public uint m_uStepcmn_Flags = 0;
    public double m_uStepcmn_Integration_Agl_Trq_Threshold = 0;
    public bool m_uStepcmn_Integration_Agl_Lower_Err = false;
    public bool m_uStepcmn_Integration_Agl_Upper_Err = false;
    public double m_uStepcmn_Integration_Agl_Lower = 0;
    public double m_uStepcmn_Integration_Agl_Upper = 0;
    public bool m_uStepcmn_Integration_Tm_Lower_Err = false;
    public bool m_uStepcmn_Integration_Tm_Upper_Err = false;
    public double m_uStepcmn_Integration_Tm_Lower = 0;
    public double m_uStepcmn_Integration_Tm_Upper = 0;


    public bool isForWriting
    {
      get { return this.m_bIsForWriting; }
      set { this.m_bIsForWriting = value; }
    }

    public bool isActivateNormalRotation
    {
      get { return this.m_bIsActivateNormalRotation; }
      set { this.m_bIsActivateNormalRotation = value; }
    }

    public bool isActivateCounterRotation
    {
      get { return this.m_bIsActivateCounterRotation; }
      set { this.m_bIsActivateCounterRotation = value; }
    }

    /// <summary>
    /// Reads and writes m_strCWcounter, and isLabelDelete below wraps m_strDelete; neither string
    /// takes part in Equals.
    /// </summary>
    public string isLabelNumber
    {
      get { return this.m_strCWcounter; }
      set { this.m_strCWcounter = value; }
    }

    public string isLabelDelete
    {
      get { return this.m_strDelete; }
      set { this.m_strDelete = value; }
    }

    public uint JobID
    {
      get { return this.m_uJobID; }
      set { this.m_uJobID = value; }
    }

    public string JobDescription
    {
      get { return this.m_strJobDescription; }
      set { this.m_strJobDescription = value; }
    }

    public bool IsCWEnabled
    {
      get { return this.m_bIsCWEnabled; }
      set { this.m_bIsCWEnabled = value; }
    }

    public bool IsEnabled
    {
      get { return this.m_bIsEnabled; }
      set { this.m_bIsEnabled = value; }
    }

    /// <summary>
    /// Sized by ECToolJobData.m_iMaxTransitStep. The field initializer runs before the constructor
    /// body, which then fills each slot.
    /// </summary>
    public JobParameter_Transit[] m_arrTransit = new JobParameter_Transit[ECToolJobData.m_iMaxTransitStep];

    /// <summary>
    /// 設定フラグの初期化
    /// </summary>
    /// <param name="IN_bIsForWriting"></param>
    /// <param name="IN_bIsActivateNormalRotation"></param>
    /// <param name="IN_bIsActivateCounterRotation"></param>
    public ECToolJobParameter(bool IN_bIsForWriting, bool IN_bIsActivateNormalRotation, bool IN_bIsActivateCounterRotation, uint IN_uJobID, string IN_strJobDescription)
    {
      // Copies the flags, ID and description as given; a null description is stored as null and
      // compares equal only to another null.
      this.m_bIsForWriting = IN_bIsForWriting;
      this.m_bIsActivateNormalRotation = IN_bIsActivateNormalRotation;
      this.m_bIsActivateCounterRotation = IN_bIsActivateCounterRotation;
      this.m_uJobID = IN_uJobID;
      this.m_strJobDescription = IN_strJobDescription;

      // Without this loop every slot would stay null, and Equals would fail when it calls Equals
      // on the first step.
      for (int iCounter = 0; iCounter < ECToolJobData.m_iMaxTransitStep; iCounter++)
      {
        m_arrTransit[iCounter] = new JobParameter_Transit();
      }
    }

    /// <summary>
    /// オブジェクト同士の比較を行う
    /// </summary>
    /// <param name="IN_pObject"></param>
    /// <returns></returns>
    public override bool Equals(Object IN_pObject)
    {
      bool blResult = true;

      // Same precondition as the transit comparison: the argument must be a non-null
      // ECToolJobParameter.
      ECToolJobParameter objJobParameter = (ECToolJobParameter)IN_pObject;

      blResult &= this.m_uJobID == objJobParameter.m_uJobID;
      // String equality here compares contents, not references.
      blResult &= this.m_strJobDescription == objJobParameter.m_strJobDescription;

      blResult &= this.m_uStepcmn_Flags == objJobParameter.m_uStepcmn_Flags;
      blResult &= this.m_uStepcmn_Integration_Agl_Trq_Threshold == objJobParameter.m_uStepcmn_Integration_Agl_Trq_Threshold;
      blResult &= this.m_uStepcmn_Integration_Agl_Lower_Err == objJobParameter.m_uStepcmn_Integration_Agl_Lower_Err;
      blResult &= this.m_uStepcmn_Integration_Agl_Upper_Err == objJobParameter.m_uStepcmn_Integration_Agl_Upper_Err;
      blResult &= this.m_uStepcmn_Integration_Agl_Lower == objJobParameter.m_uStepcmn_Integration_Agl_Lower;
      blResult &= this.m_uStepcmn_Integration_Agl_Upper == objJobParameter.m_uStepcmn_Integration_Agl_Upper;
      blResult &= this.m_uStepcmn_Integration_Tm_Lower_Err == objJobParameter.m_uStepcmn_Integration_Tm_Lower_Err;
      blResult &= this.m_uStepcmn_Integration_Tm_Upper_Err == objJobParameter.m_uStepcmn_Integration_Tm_Upper_Err;
      blResult &= this.m_uStepcmn_Integration_Tm_Lower == objJobParameter.m_uStepcmn_Integration_Tm_Lower;
      blResult &= this.m_uStepcmn_Integration_Tm_Upper == objJobParameter.m_uStepcmn_Integration_Tm_Upper;

      // Walks the slots by index, so step order matters: the same steps in a different order
      // compare unequal. Both arrays have the same length because the same constant sizes each.
      for (int iCounter = 0; iCounter < ECToolJobData.m_iMaxTransitStep; iCounter++)
      {
        blResult &= this.m_arrTransit[iCounter].Equals(objJobParameter.m_arrTransit[iCounter]);
      }

      return blResult;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
