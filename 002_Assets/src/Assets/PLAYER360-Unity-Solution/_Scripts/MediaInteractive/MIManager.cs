/*
 * Turns media-interaction data models into placed scene objects and drives their loading and
 * visibility. MIDefineObject maps a type string to an element prefab. MIManager picks a processor
 * and hands it the data, and the processor asks each prefab's InstantiateMIElement for a pooled or
 * new copy placed from longitude, latitude and distance. Elements load through a coroutine hosted
 * on the shared MIManager.instance, and MIManager loads them one after another before setting
 * isAllMILoaded. The expected order is CreateProcessor, SetMIData, CreateMIElements,
 * LoadMIElements, then StartShowMediaInteraction; Update and application pause are forwarded to
 * the processor.
 */
using GalvaRio;
using GalvaRio.ExComponent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive
{
    /// <summary>
    /// Create object MIList from Assets/Create/Player360/InteractiveList
    /// </summary>
    [CreateAssetMenu(fileName = "MIList", menuName = "Player360/InteractiveList")]
    public class MIDefineObject : ScriptableObject
    {
        /// <summary>
        /// Parallel to elements: the prefab for keys[i] is elements[i], so both lists must be kept
        /// in the same order in the asset.
        /// </summary>
        [SerializeField]  private List<string> keys;
        [SerializeField]  private MIElementBase[] elements;

        public MIElementBase GetElementPrefab(string key)
        {
            // A missing key gives null, and so does a key whose index runs past the end of
            // elements; with duplicate keys IndexOf picks the first, so later duplicates are never
            // returned.
            if (!keys.Contains(key))
            {
                return null;
            }

            int index = keys.IndexOf(key);
            if (elements.Length <= index)
            {
                return null;
            }
            return elements[index];
        }
    }

    /// <summary>
    /// Base for interactive elements; a prefab instance acts as a factory through
    /// InstantiateMIElement, and the copies it returns carry the per-element state below.
    /// </summary>
    public abstract class MIElementBase : MonoBehaviour
    {
        public string elementType { get; protected set; }

        /// <summary>
        /// initCalled gates the show callback, and loadStarted together with loaded keeps Load from
        /// starting a second coroutine; SetInitialStatus and Unload reset all three.
        /// </summary>
        protected bool initCalled = false;
        protected bool loadStarted = false;
        public bool loaded { get; protected set; }
        public bool showed { get; protected set; }

        /// <summary>
        /// Placement from the data model: initialPosition holds longitude in x and latitude in y,
        /// which ApplyInitialPhysicData feeds to MIManager.CalculatePosition together with
        /// initialDistance.
        /// </summary>
        protected Vector2 initialPosition { get; private set; }
        protected Vector3 initialSize { get; private set; }
        protected Quaternion initialRotation { get; private set; }
        protected float initialDistance { get; private set; }

        protected event Action<bool> OnElementShowSetEvent;
        
        protected ObjectInfo info;

        /// <summary>
        /// Called on the prefab, not on a live element: it reuses a pooled object stored under the
        /// prefix plus miType, or clones this prefab under parent, then resets and configures the
        /// copy and returns it.
        /// </summary>
        public virtual MIElementBase InstantiateMIElement(Transform parent, MediaInteractionDataModel miData,
            Action<bool> onElementShowSetAction = null)
        {
            Model.MediaInteractionDataModel.PhysicData physicInfo = miData.miPhysicData;
            
            MIElementBase miElement =
                ObjectPoolSystem.RetrieveFromPooling<MIElementBase>(AppConstant.OBJECT_KEY_MEDIAINTERACTIVE_PREFIX + miData.miType,
                    parent, Vector3.zero, false);

            if (miElement == null)
            {
                // 풀링에 없어서 생성
                miElement = Instantiate(this, parent);
            }

            // SET INITIAL STATUS OF MI-ELEMENT
            miElement.SetInitialStatus();

            // SET INIT. DATA
            miElement.SetInitData(physicInfo.position, physicInfo.size
                , physicInfo.rotation, physicInfo.distance);
            miElement.SetAdditionalData(miData.miAdditionalData);

            // Replaces any callback left from an earlier pooled use; with a null action SetShow
            // raises nothing.
            miElement.OnElementShowSetEvent = onElementShowSetAction;
            miElement.elementType = miData.miType;

            // Add DebugInfo
            if (miElement.info != null)
            {
                miElement.info.SetInfo(true, null);
            }

            miElement.AddInfo("type: " + miData.miType
                , "Position (lon, lat, dis): " + new Vector3(miData.miPhysicData.position.x, miData.miPhysicData.position.y, miData.miPhysicData.distance)
                , "Size: " + miData.miPhysicData.size);
            if (miData.miTimeData != null)
            {
                miElement.AddInfo("time: " + new Vector2(miData.miTimeData.startTimeMS, miData.miTimeData.endTimeMS));
            }

            // Set last, so the SetShow(false) inside SetInitialStatus runs with initCalled false
            // and does not raise the show callback during setup.
            miElement.initCalled = true;

            return miElement;
        }

        /// <summary>
        /// Stores the placement and applies it to the transform at once; position is derived from
        /// longitude, latitude and distance, while rotation is copied as is.
        /// </summary>
        protected void SetInitData(Vector2 initPos, Vector3 initSize, Quaternion initRotation, float initDistance)
        {
            this.initialPosition = initPos;
            this.initialSize = initSize;
            this.initialRotation = initRotation;
            this.initialDistance = initDistance;

            ApplyInitialPhysicData();
        }

        public virtual void AddAdditionalData(Dictionary<string, object> additionalData)
        {
        }
        /// <summary>
        /// Wraps one pair in a new single-entry dictionary and passes it to the virtual overload,
        /// which does nothing unless a subclass overrides it.
        /// </summary>
        public void AddAdditionalData(string key, object value)
        {
            Dictionary<string, object> additionalData = new Dictionary<string, object>();
            additionalData.Add(key, value);
            AddAdditionalData(additionalData);
        }

        protected abstract void SetAdditionalData(Dictionary<string, object> additionalData);

        /// <summary>
        /// Hides the element first, which also deactivates its GameObject, then clears the flags so
        /// a pooled copy loads again from scratch.
        /// </summary>
        protected virtual void SetInitialStatus()
        {
            SetShow(false);

            this.initCalled = false;
            this.loadStarted = false;
            this.loaded = false;
        }

        /// <summary>
        /// ObjectInfo is optional; when it is absent, info stays null and AddInfo does nothing.
        /// </summary>
        protected virtual void Awake()
        {
            info = GetComponent<ObjectInfo>();
        }

        public void AddInfo(params string[] values)
        {
            if(this.info != null)
            { 
                info.SetInfo(false, values);
            }
        }

        protected virtual void OnEnable()
        {
        }
        protected virtual void OnDisable()
        {
        }

        protected virtual void ApplyInitialPhysicData()
        {
            transform.localPosition = MIManager.CalculatePosition(
                this.initialPosition.x, this.initialPosition.y, this.initialDistance);
            AddInfo("Calculated Position (x,y,z): " + transform.localPosition);

            transform.localRotation = this.initialRotation;
        }

        /// <summary>
        /// Runs at most once per load cycle: a call while loading or after loading returns at once.
        /// The coroutine is hosted on MIManager.instance because the element is usually inactive
        /// here, and Unity cannot start a coroutine on an inactive GameObject; MIManager.instance
        /// must therefore exist.
        /// </summary>
        public void Load()
        {
            if (this.loaded || this.loadStarted)
            {
                return;
            }

            this.loadStarted = true;

            MIManager.instance.StartCoroutine(this.Load_Coroutine());
        }

        /// <summary>
        /// Runs the immediate step, waits one frame, then steps the subclass's async enumerator by
        /// hand and forwards each yielded value to Unity, so waits such as WaitForSeconds still
        /// take effect; loaded becomes true only after the async step finishes.
        /// </summary>
        protected IEnumerator Load_Coroutine()
        {
            this.Load_Step_Immediate();

            yield return null;

            var asyncLoad = this.Load_Step_Async();
            while (asyncLoad.MoveNext())
            {
                yield return asyncLoad.Current;
            }

            this.loaded = true;
        }

        protected virtual void Load_Step_Immediate()
        {
        }
        protected virtual IEnumerator Load_Step_Async()
        {
            yield return null;
        }

        /// <summary>
        /// Hides the element if shown and clears the flags, so the next Load runs both load steps
        /// again; the show callback is left in place.
        /// </summary>
        public virtual void Unload()
        {
            if (showed) { SetShow(false); }
            
            this.initCalled = false;
            this.loaded = false;
            this.loadStarted = false;
        }

        /// <summary>
        /// Showing an unloaded element starts Load but does not wait for it, so the object becomes
        /// active before loading finishes. The GameObject is toggled before SetShow_Impl runs,
        /// showed is updated before the callback, and the callback fires only once
        /// InstantiateMIElement has finished setup.
        /// </summary>
        public void SetShow(bool show)
        {
            if (!this.loaded && show) { Load(); }

            gameObject.SetActive(show);

            SetShow_Impl(show);

            this.showed = show;
            if (this.initCalled && this.OnElementShowSetEvent != null)
            {
                this.OnElementShowSetEvent(show);
            }
        }

        protected virtual void SetShow_Impl(bool show)
        {
        }
    }

    /// <summary>
    /// Scene component that owns the active processor and exposes the create, load, show and clear
    /// steps; its static helpers convert spherical placement and UI sizes.
    /// </summary>
    public class MIManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last MIManager to wake wins; MIElementBase.Load depends on it to
        /// host load coroutines.
        /// </summary>
        public static MIManager instance;

		[SerializeField] protected MIDefineObject preDefinedElementsObject;
		[SerializeField] protected Transform parentContainer;
		[SerializeField] protected SimpleSwitchAnimationBase simpleSwitchAnim;

        public bool isAllMILoaded { get; private set; }
        public bool isAllMICreated { get; private set; }

        protected MIProcessorType processorType;
        protected MIManagerProcesserBase managerProcessor;
        protected TimeRef timeRef;

        protected void Awake()
        {
            instance = this;

            isAllMILoaded = false;
            isAllMICreated = false;

            // Without an assigned container, elements are parented to this object.
            if (parentContainer == null)
            {
                parentContainer = GetComponent<Transform>();
            }
        }

        /// <summary>
        /// Any type other than still or simpleTimer logs an error and leaves managerProcessor as it
        /// was, which is null if no processor was created before. The still processor is not given
        /// timeRef.
        /// </summary>
        public void CreateProcessor(MIProcessorType pType, TimeRef newTimeRef)
        {
            this.processorType = pType;
            this.timeRef = newTimeRef;

            switch (pType)
            {
                case MIProcessorType.still:
                    this.managerProcessor = new MIProcessorStatic(
                        this.preDefinedElementsObject, this.parentContainer);
                    break;
                case MIProcessorType.simpleTimer:
                    this.managerProcessor = new MIProcessorSimpleTimeRef(
                        this.preDefinedElementsObject, this.parentContainer, timeRef);
                    break;
                default:
                    Debug.LogError("MIManager type not implemented! type=" + processorType);
                    break;
            }
        }
        public void SetMIData(params MediaInteractionDataModel[] dataCollection)
        {
            if (this.managerProcessor == null)
            {
                Debug.LogError("MIManager.SetMIData() managerProcessor is empty!");
                return;
            }
            this.managerProcessor.SetMIData(dataCollection);
        }

        /// <summary>
        /// isAllMICreated is set right after the post-process coroutine is started, not when it
        /// finishes.
        /// </summary>
        public void CreateMIElements()
        {
            if (managerProcessor == null)
            {
                return;
            }
            managerProcessor.CreateMIElements();
            StartCoroutine(managerProcessor.CreateMIElements_PostProcess());
            isAllMICreated = true;
        }

        public void ClearMIElements()
        {
            if(managerProcessor == null)
            {
                return;
            }
            managerProcessor.ClearMIElements();
        }

        public void LoadMIElements()
        {
            StartCoroutine(this.LoadMIElements_Coroutine());
        }

        /// <summary>
        /// Loads elements strictly one at a time in the processor's order: the next Load starts
        /// only after the previous element reports loaded. isAllMILoaded becomes true even when the
        /// list is null or empty.
        /// </summary>
        IEnumerator LoadMIElements_Coroutine()
        {
            List<MIElementBase> newList = managerProcessor.GetSortedElementList();

            if (newList != null && newList.Count > 0)
            {
                foreach (MIElementBase mieb in newList)
                {
                    mieb.Load();

                    yield return new WaitUntil(() =>
                    {
                        return mieb.loaded;
                    });
                }
            }

            isAllMILoaded = true;
        }

        /// <summary>
        /// Shows elements through the processor, then calls the switch animation with true;
        /// StopShowMediaInteraction mirrors this with false.
        /// </summary>
        public void StartShowMediaInteraction()
        {
            if (this.managerProcessor != null)
            {
                this.managerProcessor.StartShowMediaInteraction();
            }

            if (this.simpleSwitchAnim != null)
            {
                this.simpleSwitchAnim.Switch(true, false);
            }
        }

        public void StopShowMediaInteraction()
        {
            if (this.managerProcessor != null)
            {
                this.managerProcessor.StopShowMediaInteraction();
            }

            if (this.simpleSwitchAnim != null)
            {
                this.simpleSwitchAnim.Switch(false, false);
            }
        }

        protected void Start()
        {
        }

        /// <summary>
        /// Drives the processor each frame once one exists; the base processor's update does
        /// nothing.
        /// </summary>
        protected void Update()
        {
            if (this.managerProcessor == null)
            {
                return;
            }
            this.managerProcessor.UpdateMediaInteraction();
        }

        /// <summary>
        /// Skipped in scene test mode; otherwise the base processor's handler hides all elements on
        /// pause and calls start again on resume.
        /// </summary>
        protected void OnApplicationPause(bool pause)
        {
            if (AppManager.IsSceneTestMode())
            {
                return;
            }
            if (this.managerProcessor == null)
            {
                return;
            }
            this.managerProcessor.OnApplicationPause(pause);
        }

        /// <summary>
        /// Turns longitude and latitude in degrees into a local position: forward is tilted by
        /// latitude about the left axis, then turned by longitude about up. Example: lon 0, lat 0,
        /// distance 6 gives (0, 0, 6); lon 90, lat 0 gives (6, 0, 0); lon 0, lat 45 gives about (0,
        /// 4.24, 4.24), so positive latitude points upward.
        /// </summary>
        public static Vector3 CalculatePosition(float lonPos, float latPos, float distance)
        {
            Vector3 position = Quaternion.AngleAxis(lonPos, Vector3.up)
                * Quaternion.AngleAxis(latPos, -Vector3.right)
                * Vector3.forward * distance;
            return position;
        }

        /// <summary>
        /// Scales a raw size by AppConstant.UI_SIZE_MULTIPLY; the Vector2 overload scales both
        /// components.
        /// </summary>
        public static int CalculateSize(int sizeValue)
        {
            return sizeValue * AppConstant.UI_SIZE_MULTIPLY;
        }

        public static Vector2 CalculateSize(Vector2 sizeValue)
        {
            return sizeValue * AppConstant.UI_SIZE_MULTIPLY;
        }

        /// <summary>
        /// Built once and cached as a static; it is refilled only when empty, and callers receive
        /// the shared list itself, so changes they make affect later callers.
        /// </summary>
        static List<MediaInteractionDataModel> watermarkModelList;
        public static List<MediaInteractionDataModel> GetWatermarkerModelList()
        {
            if (watermarkModelList == null)
            {
                watermarkModelList = new List<MediaInteractionDataModel>();
            }

            // Twelve watermark text models at distance 6 with size 30: four longitudes 90 degrees
            // apart at latitude 45, the same four at latitude -45, and four more offset by 45
            // degrees on the horizon.
            if (watermarkModelList.Count <= 0)
            {
                float distance = 6f;
                int size = 30;

                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(0f, 45f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(90f, 45f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(-90f, 45f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(180f, 45f), distance, size, "made with PLAYER360"));

                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(0f, -45f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(90f, -45f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(-90f, -45f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(180f, -45f), distance, size, "made with PLAYER360"));
                
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(-45f, 0f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(45f, 0f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(-135f, 0f), distance, size, "made with PLAYER360"));
                watermarkModelList.Add(SimpleMarkerUtility.CreateWatermarkTextDataModel(new Vector2(135f, 0f), distance, size, "made with PLAYER360"));
            }

            return watermarkModelList;
        }
    }
}
