using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common;
using System.Linq;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// An interface that represents the store of pens shared by their users
    /// </summary>
    internal interface IPenStore
    {
        #region Methods
        
        /// <summary>
        ///  Returns true if the pen is in the application's pen store and has already been invoked GetPen otherwise returns false
        /// </summary>
        /// <param name="identity">IPenIdentity instance.</param>
        /// <returns>True if the pen is in the store, false otherwise.</returns>
        bool HasPen(IPenIdentity identity);

        /// <summary>
        /// Gets pen from the store if it already exists. If it does not exist, the store will create the pen.
        /// ReturnPen must always be called when you are finished with a pen. Not calling ReturnPen will cause memory leaks
        /// </summary>
        /// <param name="user">The user of the pen.</param>
        /// <param name="identity">PenObjectIdentity instance.</param>
        IPen GetPen(IPenUser user, IPenIdentity identity);

        /// <summary>
        /// The user object is no longer interested by the pen
        /// </summary>
        /// <param name="user">The API has finished with the pen object</param>
        /// <param name="identity">Pen identity.</param>
        /// <remarks>
        /// PenObject is no longer needed by the object.
        /// </remarks>
        void ReturnPen(IPenUser user, IPenIdentity identity);

        /// <summary>
        /// The user object is no longer interested by anyof the pens
        /// </summary>
        /// <param name="user">The API has finished with the pen object</param>
        /// <remarks>
        /// PenObject is no longer needed by the object.
        /// </remarks>
        void ReturnPens(IPenUser user);

        #endregion
    }

    /// <summary>
    /// An interface that represents a stored pen together with its users
    /// </summary>
    internal interface IPenInTheStore
    {
        #region Properties

        IPenUser[] Users
        {
            get;
        }

        IPen Pen
        {
            get;
        }

        #endregion

        #region Methods

        /// <param name="user">The user that is added</param>
        void AddUser(IPenUser user);

        /// <param name="user">The user that is removed</param>
        void RemoveUser(IPenUser user);

        #endregion
    }

    /// <summary>
    /// Represents a penObject
    /// </summary>
    internal class PenInTheStoreImpl : IPenInTheStore
    {
        #region Priate members

        private IPen _pen;

        private HashSet<IPenUser> _penUsers = new HashSet<IPenUser>();

        #endregion

        #region Constructor

        public PenInTheStoreImpl(IPen pen)
        {
            _pen = pen;
        }

        #endregion

        #region IPenInTheStore Members

        public IPen Pen
        {
            get { return (_pen); }
        }

        public IPenUser[] Users
        {
            get {
                lock(_penUsers)
                {
                    return(_penUsers.ToArray());
                }
            }
        }

        public void AddUser(IPenUser user)
        {
            lock(_penUsers)
            {
                _penUsers.Add(user);
            }
        }

        public void RemoveUser(IPenUser user)
        {
            lock(_penUsers)
            {
                _penUsers.Remove(user);
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents the PAF API store of pens
    /// </summary>
    internal class PenStoreImpl : IPenStore
    {
        #region Private members

        private Dictionary<string, IPenInTheStore> _pens = new Dictionary<string, IPenInTheStore>();
        private Dictionary<int, string> _handles = new Dictionary<int, string>();

        #endregion

        #region Constructor

        public PenStoreImpl()
        {
        }

        #endregion

        #region IPenStore Members

    /// <summary>
    /// Returns false when the identity has no string identifier.
    /// </summary>
    /// <param name="identity">IPenIdentity instance</param>
    /// <returns>True if the pen is in the store, false otherwise.</returns>
    public bool HasPen(IPenIdentity identity)
    {
      string id = identity.GetIdentity();

      if(id == null)
      {
        return(false);
      }

      lock(_pens)
      {
        return(_pens.ContainsKey(id));
      }
    }

    /// <summary>
    /// Method returns an existing stored Pen instance or is creating (and storing) a new one if it does not exist.
    /// Priority ordering: string identity / native handle
    /// </summary>
    /// <param name="user">IPenUser instance</param>
    /// <param name="identity">IPenIdentity instance</param>
    /// <returns>IPen instance</returns>
    /// <exception cref="PenException">
    /// Throws PenException exception if faield to determine pen identity from the supplied argument.
    /// </exception>
    public IPen GetPen(IPenUser user, IPenIdentity identity)
    {
      lock(_pens)
      {
          string identityString = identity.GetIdentity();
      int nativeHandle = identity.GetNativeHandle();

          if(identityString == null)
          {
              if(_handles.ContainsKey(nativeHandle) == false)
              {
                  throw(new PenException(PEN_ERROR.PAF_PENNOTCONNECTED));
              }
              
              identityString = _handles[nativeHandle];
          }

        IPenInTheStore theStore = null;

        if(_pens.ContainsKey(identityString))
        {
          theStore = _pens[identityString];
        }
        else
        {
          IPen pen = CreatePen(identity);
          if(pen == null)
          {
            throw(new PenException(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED));
          }
          theStore = new PenInTheStoreImpl(pen);
          _pens[identityString] = theStore;     
          _handles[nativeHandle] = identityString;

          PAFLogger.Info(string.Format("PenStoreImpl.GetPen: Pen {0} created ", theStore.Pen.GetId()));
        }
        
        theStore.AddUser(user);

        return(theStore.Pen);
    }
    }

    /// <summary>
    /// Removes the user from the stored pen and drops the pen from the store when it has no users left.
    /// Priority ordering: string identity / native handle 
    /// </summary>
    /// <param name="user">IPenUser instance</param>
    /// <param name="identity">IPenIdentity instance</param>
    public void ReturnPen(IPenUser user, IPenIdentity identity)
    {
      lock(_pens)
      {
          string identityString = identity.GetIdentity();
      int nativeHandle = identity.GetNativeHandle();

          if(identityString == null)
          {
              if(_handles.ContainsKey(nativeHandle) == false)
              {
                  return;
              }

              identityString = _handles[nativeHandle];
          }

      if(_pens.ContainsKey(identityString))
      {
        IPenInTheStore theStore = _pens[identityString];
        theStore.RemoveUser(user);

        if(theStore.Users.Length == 0)
        {
          _pens.Remove(identityString);
          _handles.Remove(nativeHandle);
        }
      }    
    }
    }

    /// <summary>
    /// Removes the user from all stored pens and drops the pens that have no users left.
    /// </summary>
    /// <param name="user">IPenUser instance</param>
    public void ReturnPens(IPenUser user)
    {
      lock(_pens)
      {
        List<string> keysToRemove = new List<string>();

        foreach(KeyValuePair<string, IPenInTheStore> item in _pens)
        {
      IPenInTheStore theStore = item.Value;
          theStore.RemoveUser(user);
          if(theStore.Users.Length == 0)
          {
            keysToRemove.Add(item.Key);
          }
        }

      foreach (string identityString in keysToRemove)
      {
        _pens.Remove(identityString);
        foreach(KeyValuePair<int, string> pair in _handles.Where(pair => pair.Value == identityString).ToArray())
        {
          _handles.Remove(pair.Key);
        }
      }
    }
    }

    /// <summary>
    /// Creates the pen instance matching the pen type.
    /// </summary>
    /// <param name="identity">IPenIdentity instance</param>
    /// <returns>The pen, or null for an unknown pen type.</returns>
    /// <exception cref="PenException">
    /// Throws PenException exception if failed to determine the pen type
    /// </exception>
    private IPen CreatePen(IPenIdentity identity)
    {
      PenType type;
        PenException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryGetPenType(identity.GetNativeHandle(), out type));

        IPen pen = null;

        switch(type)
        {
            case PenType.ATHENA:
              pen = new AthenaPenImpl(identity);
            break;

            case PenType.ULTIMATE_K:
              pen = new UltimatePenKImpl(identity);
            break;

            case PenType.ENTERPRISE:
                pen = new EnterprisePenImpl(identity);
                break;

            case PenType.ULTIMATE:  
                pen = new UltimatePenImpl(identity);
                break;

            case PenType.ULTIMATE_M:  
                pen = new UltimatePenMImpl(identity);
                break;

            case PenType.ULTIMATE_LARGE_MEMORY:          
                pen = new UltimateLargeMemPenImpl(identity);
                break;


            case PenType.ULTIMATE_FINGER:
                pen = new UltimateFingerPenImpl(identity);
                break;

            case PenType.PROFESSIONAL:   
                pen = new ProfessionalPenImpl(identity);
                break;

            case PenType.TIGER: 
                pen = new TigerPenImpl(identity);
                break;

            case PenType.GALILEO:
                pen = new GalileoPenImpl(identity);
                break;

            case PenType.CONVERGENCE:
                pen = new ConvergencePenImpl(identity);
                break;
        }

        return(pen);
    }

        #endregion
    }
}
