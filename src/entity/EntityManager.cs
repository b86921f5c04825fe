/*
 * A singleton that turns entity get, add, update and delete calls into request objects, sends them
 * through Communication.MainDriver on Communication.MainChannel, and reports the results back
 * through public events. Every client method validates its input first. GetEntity can answer from
 * EntityCache, and the other methods build TransportEntity lists and pass them to SendMessage,
 * which queues the request and drains the queue at once. Responses and failures are never
 * delivered directly: RaiseEventAsync wraps a reflective call to a private Raise* method in an
 * AsyncInvoke and queues it. The events fire only when Update drains that queue, in the thread
 * that calls Update.
 */
using System.Collections.Generic;
using System;
using System.Reflection;

using com.garrarel.entitysystem.entity.collection;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.communication.task;
using allalor.common;
using allalor.common.log;
using allalor.common.patterns;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication;
using System.Linq;
using com.garrarel.snowstorm.communication.messaging.amf;
namespace com.garrarel.entitysystem.entity
{
    
    /// <summary>
    /// The manager holds two FIFO queues, one for outgoing requests and one for deferred event
    /// invocations. Dispose empties and nulls both, so Reset, which runs Init again, is needed
    /// before the instance can send or update again.
    /// </summary>
    [Obsolete("EntityManager is a class reserved for prototyping by the R&D Team.It should not be used in production")]
    public class EntityManager : Singleton<EntityManager>, IUpdatable, IDisposable
    {
        #region Delegates ************************************************************************

        /// <summary>
        /// These names are looked up by reflection in RaiseEventAsync among private instance
        /// methods. Each must match a Raise* method's name exactly, or raising that event throws
        /// ArgumentException at runtime rather than failing at compile time.
        /// </summary>
        private const string __RaiseGetEntityResponseEvent         = "RaiseGetEntityResponseEvent";
        private const string __RaiseGetEntitiesByOwnerIdEvent = "RaiseGetEntitiesByOwnerIdEvent";
        private const string __RaiseAddEntityEvent          = "RaiseAddEntityEvent";
        private const string __RaiseDeleteEntityEvent       = "RaiseDeleteEntityEvent";
        private const string __RaiseUpdateEntityEvent       = "RaiseUpdateEntityEvent";
        
        #endregion

        #region Events ***************************************************************************

        /// <summary>
        /// Subscribers are called from Update, not from the call that caused the event. A failed
        /// request delivers null in place of the result payload.
        /// </summary>
        public event GetEntityResponseEvent                 OnGetEntityResponseEvent;
        public event GetEntitiesByOwnerIdResponseEvent      OnGetEntitiesByOwnerIdResponseEvent;
        public event AddEntityResponseEvent                 OnAddEntityResponseEvent;
        public event UpdateEntityResponseEvent              OnUpdateEntityResponseEvent;
        public event DeleteEntityResponseEvent              OnDeleteEntityResponseEvent;

        #endregion

        #region Fields ***************************************************************************

        /// <summary>
        /// Requests wait here between SendMessage and ProcessMessageQueue; the queue is filled and
        /// drained in the same call unless something interrupts the drain.
        /// </summary>
        private Queue<AbstractRequest> requestQueue;
        /// <summary>
        /// Holds deferred Raise* invocations until Update runs them, so event handlers always
        /// execute on the Update caller's thread.
        /// </summary>
        private Queue<AsyncInvoke> eventQueue;

        #endregion

        #region Construction *********************************************************************

        /// <summary>
        /// The subscription is made once per instance. Each successful connection drains any
        /// requests still left in requestQueue.
        /// </summary>
        private EntityManager()
        {
            Init();
            Communication.OnConnectionSuccess += Communication_OnConnectionSuccess;
        }

        /// <summary>
        /// Separated from the constructor so that Reset can rebuild the queues after Dispose has
        /// set them to null.
        /// </summary>
        private void Init()
        {
            requestQueue = new Queue<AbstractRequest>();
            eventQueue = new Queue<AsyncInvoke>();
        }

        /// <summary>
        /// Tears down subscribers, the shared EntityCache and both queues. Pending events that were
        /// never run by Update are discarded with the queue.
        /// </summary>
        public void Dispose()
        {
            #region Destroy Event Handles

            // Assigning null to a field-like event from inside the class removes every subscriber
            // at once.
            OnGetEntityResponseEvent = null;
            OnGetEntitiesByOwnerIdResponseEvent = null;
            OnAddEntityResponseEvent = null;
            OnUpdateEntityResponseEvent = null;
            OnDeleteEntityResponseEvent = null;

            #endregion

            #region Destroy Cache

            // The cache is a separate singleton, so clearing it here also affects any other code
            // that reads EntityCache.
            Singleton<EntityCache>.Instance.Clear();

            #endregion

            #region Destroy Queues

            requestQueue.Clear();
            eventQueue.Clear();
            requestQueue = null;
            eventQueue = null;

            #endregion
        }

        /// <summary>
        /// Dispose followed by Init yields empty queues and no subscribers, with the Communication
        /// subscription from the constructor still in place.
        /// </summary>
        public void Reset()
        {
            Dispose();
            Init();
        }

        #endregion

        #region Client Methods *******************************************************************

        /// <summary>
        /// The result is delivered through OnGetEntityResponseEvent, whether it comes from the
        /// cache or from the server.
        /// </summary>
        public void GetEntity(EntityId entityId)
        {
            if (entityId == null)
                throw new ArgumentNullException("entityId");

            // On a cache hit no request is sent. The cached entity still goes through the event
            // queue, so the caller sees it on the next Update just as with a server reply.
            if (Singleton<EntityCache>.Instance.ContainsKey(entityId))
            {
                var entity = Singleton<EntityCache>.Instance.Get(entityId);
                RaiseEventAsync(__RaiseGetEntityResponseEvent, entity);
            }
            else
            {
                // On a cache miss the request goes to the server, and OnGetEntityResponse later
                // reconstructs the entity from the reply.
                var request = new GetEntityRequest();
                request.entityId = entityId;
                SendMessage(request);
            }
        }

        /// <summary>
        /// This overload only unwraps the collection's canonical name and defers to the string
        /// overload, which does the full validation.
        /// </summary>
        public void GetEntityByOwnerId(EntityId ownerId, IDatabaseCollection databaseCollection)
        {
            if (ownerId == null)
                throw new ArgumentNullException("ownerId");

            if (databaseCollection == null)
                throw new ArgumentNullException("databaseCollection");

            GetEntityByOwnerId(ownerId, databaseCollection.collectionCanonicalName);
        }

        /// <summary>
        /// Results arrive through OnGetEntitiesByOwnerIdResponseEvent together with the owner id
        /// and the resolved collection.
        /// </summary>
        public void GetEntityByOwnerId(EntityId ownerId, string collectionCanonicalName)
        {
            if (ownerId == null)
                throw new ArgumentNullException("ownerId");

            if (String.IsNullOrEmpty(collectionCanonicalName))
                throw new ArgumentNullException("collectionCanonicalName");

            // The name is checked before sending, so an unknown collection fails here with
            // ArgumentException instead of coming back as a server error.
            if (!DatabaseCollectionUtil.isCanonicalNameValid(collectionCanonicalName))
                throw new ArgumentException(String.Format("\"{0}\" is not a valid collection canonical name.", collectionCanonicalName));

            var request = new GetEntitiesByOwnerIdRequest();
            request.ownerId = ownerId;
            request.databaseCollectionCanonicalName = collectionCanonicalName;

            SendMessage(request);
        }

        /// <summary>
        /// Wraps a single entity into a one-element transport list so the single and batch paths
        /// share AddEntity_private.
        /// </summary>
        public void AddEntity(IEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            var transport = TransportEntity.Instantiate(entity);
            AddEntity_private(new List<TransportEntity>() { transport });
        }

        /// <summary>
        /// An empty sequence never reaches the server. RaiseAddEntityEvent is called directly, so
        /// subscribers are notified synchronously inside this call with an empty id list, not on
        /// the next Update.
        /// </summary>
        public void AddEntity(IEnumerable<IEntity> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            // Count() may enumerate the sequence, and Instantiate below enumerates it again, so a
            // lazily built sequence is walked twice.
            if (entities.Count() == 0)
            {
                RaiseAddEntityEvent(new List<EntityId>(0));
                return;
            }

            var transports = TransportEntity.Instantiate(entities, false);
            AddEntity_private(transports);
        }

        /// <summary>
        /// This is the single point where add requests are built. Its empty check covers a
        /// transport list that comes back empty even though the input was not.
        /// </summary>
        private void AddEntity_private(List<TransportEntity> transports)
        {
            if (transports == null)
                throw new ArgumentNullException("transports");

            if (transports.Count() == 0)
            {
                RaiseAddEntityEvent(new List<EntityId>(0));
                return;
            }

            // The ids of the added entities come back in AddEntityResponse.ids and are forwarded
            // to OnAddEntityResponseEvent.
            var request = new AddEntityRequest();
            request.transportEntities = transports;

            SendMessage(request);
        }

        /// <summary>
        /// Deletes by converting the entity itself into a transport, so it does not need to be
        /// present in EntityCache.
        /// </summary>
        public void DeleteEntity(IEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            var transport = TransportEntity.Instantiate(entity);
            
            DeleteEntity_private(transport);
        }

        /// <summary>
        /// As with AddEntity, an empty input fires the delete event synchronously with an empty
        /// list and sends nothing.
        /// </summary>
        public void DeleteEntity(IEnumerable<IEntity> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            if (entities.Count() == 0)
            {
                RaiseDeleteEntityEvent(new List<EntityId>(0));
                return;
            }

            var transports = TransportEntity.Instantiate(entities, false);

            DeleteEntity_private(transports);
        }

        /// <summary>
        /// Unlike the IEntity overload, this one needs the entity to be cached, because the
        /// transport is built from the cached object. An id that is not cached throws
        /// ArgumentException.
        /// </summary>
        public void DeleteEntity(EntityId entityId)
        {
            if (entityId == null)
                throw new ArgumentNullException("entityId");

            if (!Singleton<EntityCache>.Instance.ContainsKey(entityId))
                throw new ArgumentException(String.Format("Entity not found in cache for entityId={0}", entityId));

            var entity = Singleton<EntityCache>.Instance.Get(entityId);

            var transport = TransportEntity.Instantiate(entity);
            DeleteEntity_private(transport);
        }

        /// <summary>
        /// Resolves every id through the cache and then sends a single batch delete request.
        /// </summary>
        public void DeleteEntity(IEnumerable<EntityId> entityIds)
        {
            if (entityIds == null)
                throw new ArgumentNullException("entityIds");

            if (entityIds.Count() == 0)
            {
                RaiseDeleteEntityEvent(new List<EntityId>(0));
                return;
            }

            // Whatever the cache returns for these ids is what gets sent.
            var entities = Singleton<EntityCache>.Instance.Get(entityIds);

            // The method fails only when the cache returns no entities at all. The message formats
            // the sequence object itself, not the individual ids.
            if (entities.Count == 0)
                throw new ArgumentException(String.Format("Not Entity found in cache for entityIds={0}", entityIds));

            var transports = TransportEntity.Instantiate(entities, false);

            DeleteEntity_private(transports);
        }

        /// <summary>
        /// Adapts the single-transport overloads to the list-based path so that request
        /// construction happens in one place.
        /// </summary>
        private void DeleteEntity_private(TransportEntity transport)
        {
            DeleteEntity_private(new List<TransportEntity>() { transport });
        }

        /// <summary>
        /// Shared end point for every delete overload. The empty-list check here mirrors the public
        /// overloads and notifies synchronously.
        /// </summary>
        private void DeleteEntity_private(List<TransportEntity> transports)
        {
            if (transports == null)
                throw new ArgumentNullException("transports");

            if (transports.Count() == 0)
            {
                RaiseDeleteEntityEvent(new List<EntityId>(0));
                return;
            }

            // The server's reply lists the deleted ids in DeleteEntityResponse.ids.
            DeleteEntityRequest request = new DeleteEntityRequest();
            request.transportEntities = transports;

            SendMessage(request);
        }

        /// <summary>
        /// Sends the entity's current state as a transport, regardless of what the cache holds.
        /// </summary>
        public void UpdateEntity(IEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            var transport = TransportEntity.Instantiate(entity);
            UpdateEntity_private(transport);
        }

        /// <summary>
        /// An empty input short-circuits with an immediate, synchronous update event carrying an
        /// empty list.
        /// </summary>
        public void UpdateEntity(IEnumerable<IEntity> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");

            if (entities.Count() == 0)
            {
                RaiseUpdateEntityEvent(new List<EntityId>(0));
                return;
            }

            var transports = TransportEntity.Instantiate(entities, false);
            UpdateEntity_private(transports);
        }

        /// <summary>
        /// The entity must be cached; its cached state is what gets sent to the server.
        /// </summary>
        public void UpdateEntity(EntityId entityId)
        {
            if (entityId == null)
                throw new ArgumentNullException("entity");

            // An id that is not cached is rejected before anything is queued.
            if (!Singleton<EntityCache>.Instance.ContainsKey(entityId))
                throw new ArgumentException(String.Format("Entity not found in cache for entityId={0}", entityId));
            var entity = Singleton<EntityCache>.Instance.Get(entityId);
            var transport = TransportEntity.Instantiate(entity);

            UpdateEntity_private(transport);
        }

        /// <summary>
        /// Batch form of the id-based update. It throws only when the cache yields nothing for the
        /// given ids.
        /// </summary>
        public void UpdateEntity(IEnumerable<EntityId> entityIds)
        {
            if (entityIds == null)
                throw new ArgumentNullException("entityIds");

            if (entityIds.Count() == 0)
            {
                RaiseUpdateEntityEvent(new List<EntityId>(0));
                return;
            }

            // The cache lookup decides which entities are sent.
            var entities = Singleton<EntityCache>.Instance.Get(entityIds);

            if (entities.Count == 0)
                throw new ArgumentException(String.Format("Not Entity found in cache for entityIds={0}", entityIds));

            var transports = TransportEntity.Instantiate(entities, false);

            UpdateEntity_private(transports);
        }

        /// <summary>
        /// Wraps one transport in a list so that every update path goes through the list overload.
        /// </summary>
        private void UpdateEntity_private(TransportEntity transport)
        {
            UpdateEntity_private(new List<TransportEntity>() { transport });
        }

        /// <summary>
        /// Common end point for the update overloads: it builds one UpdateEntityRequest per call
        /// and queues it.
        /// </summary>
        private void UpdateEntity_private(List<TransportEntity> transports)
        {
            if (transports == null)
                throw new ArgumentNullException("transports");

            if (transports.Count() == 0)
            {
                RaiseUpdateEntityEvent(new List<EntityId>(0));
                return;
            }

            var request = new UpdateEntityRequest();
            request.transportEntities = transports;

            SendMessage(request);
        }

        #endregion

        #region Server Communication Methods *****************************************************

        /// <summary>
        /// Registered as the response handler in SendMessage_GetEntityRequest.
        /// </summary>
        internal void OnGetEntityResponse(GetEntityResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            // A response that carries an exception is rethrown as ApplicationException without
            // raising the event, so subscribers get no callback for this case.
            if (response.exception != null)
                throw new ApplicationException("GetEntityResponse failed...");

            // PrefabManager rebuilds a live IEntity from the wire transport before it is handed to
            // subscribers.
            var entity = Singleton<PrefabManager>.Instance.Reconstruct(response.transportEntity);

            RaiseEventAsync(__RaiseGetEntityResponseEvent, entity);
        }

        /// <summary>
        /// Registered as the response handler for owner-id queries. It converts the reply into the
        /// owner id, the collection object and the reconstructed entities.
        /// </summary>
        internal void OnGetEntitiesByOwnerIdResponse(GetEntitiesByOwnerIdResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            if (response.exception != null)
                throw new ApplicationException("GetEntitiesByOwnerIdResponse failed...");

            // The owner id and collection name are taken from the response, not from the original
            // request.
            var _ownerId = response.ownerId;
            // The canonical name is turned back into a collection object, so subscribers receive
            // the same type they can pass to GetEntityByOwnerId.
            var _databaseCollection = DatabaseCollectionUtil.GetCollection(response.databaseCollectionCanonicalName);
            var _entitys = Singleton<PrefabManager>.Instance.Reconstruct(response.transportEntities);

            // The three values are passed as a three-element array that matches
            // RaiseGetEntitiesByOwnerIdEvent's parameters in order.
            RaiseEventAsync(__RaiseGetEntitiesByOwnerIdEvent, _ownerId, _databaseCollection, _entitys);
        }

        /// <summary>
        /// Forwards the server-assigned ids unchanged. A response carrying an exception throws
        /// instead of notifying.
        /// </summary>
        internal void OnAddEntityResponse(AddEntityResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            if (response.exception != null)
                throw new ApplicationException("AddEntityResponse failed...");

            // Passing a List<EntityId> as the single params argument produces a one-element array
            // holding that list.
            RaiseEventAsync(__RaiseAddEntityEvent, response.ids);
        }

        /// <summary>
        /// Same pattern as add: forward the ids, or throw when the response carries an exception.
        /// </summary>
        internal void OnUpdateEntityResponse(UpdateEntityResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            if (response.exception != null)
                throw new ApplicationException("UpdateEntityResponse failed...");

            RaiseEventAsync(__RaiseUpdateEntityEvent, response.ids);
        }

        /// <summary>
        /// Same pattern as add and update, for deletions.
        /// </summary>
        internal void OnDeleteEntityResponse(DeleteEntityResponse response)
        {
            if (response == null)
                throw new ArgumentNullException("response");

            if (response.exception != null)
                throw new ApplicationException("DeleteEntityRequest failed...");

            RaiseEventAsync(__RaiseDeleteEntityEvent, response.ids);
        }

        #endregion

        #region Messaging Methods ****************************************************************

        /// <summary>
        /// Triggered by Communication when a connection succeeds, so requests still left in the
        /// queue get sent.
        /// </summary>
        private void Communication_OnConnectionSuccess()
        {
            ProcessMessageQueue();
        }

        /// <summary>
        /// Every outgoing request goes through here. It enqueues first and then drains, so requests
        /// leave in the order they were made.
        /// </summary>
        private void SendMessage(AbstractRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            requestQueue.Enqueue(request);
            ProcessMessageQueue();
        }

        /// <summary>
        /// Drains the request queue completely, dispatching on the runtime type to the matching
        /// typed sender.
        /// </summary>
        private void ProcessMessageQueue()
        {
            while (requestQueue.Count > 0)
            {
                var _request = requestQueue.Dequeue();

                // A request whose type matches none of these branches is dequeued and never sent.
                if (_request is GetEntityRequest)
                {
                    SendMessage_GetEntityRequest((GetEntityRequest)_request);
                }
                else if (_request is GetEntitiesByOwnerIdRequest)
                {
                    SendMessage_GetEntityByOwnerId((GetEntitiesByOwnerIdRequest)_request);
                }
                else if (_request is AddEntityRequest)
                {
                    SendMessage_AddEntityRequest((AddEntityRequest)_request);
                }
                else if (_request is UpdateEntityRequest)
                {
                    SendMessage_UpdateEntityRequest((UpdateEntityRequest)_request);
                }
                else if (_request is DeleteEntityRequest)
                {
                    SendMessage_DeleteEntityRequest((DeleteEntityRequest)_request);
                }
            }
        }

        /// <summary>
        /// Each sender creates a task and attaches three handlers: one for a response, one for a
        /// client-side exception and one for a server-side exception.
        /// </summary>
        private void SendMessage_GetEntityRequest(GetEntityRequest request)
        {
            // The generic arguments fix the response type, so the handler below receives a
            // GetEntityResponse.
            var task = Communication.MainDriver.SendMessage<GetEntityRequest, GetEntityResponse>(request, Communication.MainChannel);
            task.AddResponseHandler(OnGetEntityResponse);
            // A failure is logged and then reported as a null entity, so subscribers receive a
            // callback for failures as well. Passing the literal null makes the params array
            // itself null, and AsyncInvoke then builds a one-element array of nulls.
            task.AddClientExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseGetEntityResponseEvent, null);
            
            });
            // Server-side failures are handled exactly like client-side ones.
            task.AddServerExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseGetEntityResponseEvent, null);
            });
        }

        /// <summary>
        /// Sends an owner-id query. Its failure handlers rebuild the owner id and collection from
        /// the original request.
        /// </summary>
        private void SendMessage_GetEntityByOwnerId(GetEntitiesByOwnerIdRequest request)
        {
            var task = Communication.MainDriver.SendMessage<GetEntitiesByOwnerIdRequest, GetEntitiesByOwnerIdResponse>(request, Communication.MainChannel);
            task.AddResponseHandler(OnGetEntitiesByOwnerIdResponse);
            task.AddClientExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                // The request is read from the task so that subscribers can tell which query
                // failed; the entity list is null.
                var _request = task.Request;
                RaiseEventAsync(__RaiseGetEntitiesByOwnerIdEvent, _request.ownerId, 
                    DatabaseCollectionUtil.GetCollection(_request.databaseCollectionCanonicalName), null);
            });
            task.AddServerExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                var _request = task.Request;
                RaiseEventAsync(__RaiseGetEntitiesByOwnerIdEvent, _request.ownerId, 
                    DatabaseCollectionUtil.GetCollection(_request.databaseCollectionCanonicalName), null);
            });
        }

        /// <summary>
        /// Failures here raise the add event with a null id list, which is distinct from the empty
        /// list raised when the input was empty.
        /// </summary>
        private void SendMessage_AddEntityRequest(AddEntityRequest request)
        {
            var task = Communication.MainDriver.SendMessage<AddEntityRequest, AddEntityResponse>(request, Communication.MainChannel);
            task.AddResponseHandler(OnAddEntityResponse);
            task.AddClientExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseAddEntityEvent, null);
            });
            task.AddServerExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseAddEntityEvent, null);
            });
        }

        /// <summary>
        /// Mirrors the add sender. A null id list tells subscribers the update failed.
        /// </summary>
        private void SendMessage_UpdateEntityRequest(UpdateEntityRequest request)
        {
            var task = Communication.MainDriver.SendMessage<UpdateEntityRequest, UpdateEntityResponse>(request, Communication.MainChannel);
            task.AddResponseHandler(OnUpdateEntityResponse);
            task.AddClientExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseUpdateEntityEvent, null);
            });
            task.AddServerExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseUpdateEntityEvent, null);
            });
        }

        /// <summary>
        /// Mirrors the add sender for deletions. A null list signals failure.
        /// </summary>
        private void SendMessage_DeleteEntityRequest(DeleteEntityRequest request)
        {
            var task = Communication.MainDriver.SendMessage<DeleteEntityRequest, DeleteEntityResponse>(request, Communication.MainChannel);
            task.AddResponseHandler(OnDeleteEntityResponse);
            task.AddClientExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseDeleteEntityEvent, null);
            });
            task.AddServerExceptionHandler(exception => 
            {
                Log.Error(task.BuildExceptionErrorMessage(exception));
                RaiseEventAsync(__RaiseDeleteEntityEvent, null);
            });
        }

        /// <summary>
        /// Defers an event by capturing the target Raise* method and its arguments. Nothing runs
        /// until Update. For example, RaiseEventAsync(__RaiseAddEntityEvent, ids) queues a call
        /// that Update later turns into RaiseAddEntityEvent(ids).
        /// </summary>
        private void RaiseEventAsync(string methodName, params object[] parameters)
        {
            if (methodName == null)
                throw new ArgumentNullException("methodName");

            // Only non-public instance methods are searched, which matches the private Raise*
            // methods that the name constants refer to.
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);

            // A misspelled constant surfaces here, at the moment the event is raised, as an
            // ArgumentException naming the method.
            if (method == null)
            {
                string errorTxt = String.Format("No method named '{0}' found on {1}.", methodName, this);
                throw new ArgumentException(errorTxt, methodName);
            }
            
            // The instance itself is the invocation target, so the deferred call keeps the manager
            // referenced until it runs.
            var asyncMethod = new AsyncInvoke(this, method, parameters);

            // The call joins the FIFO queue behind any earlier events, so subscribers see events
            // in the order they were raised.
            eventQueue.Enqueue(asyncMethod);
        }

        /// <summary>
        /// The null check keeps an invocation without subscribers from throwing. entity may be null
        /// after a failed request.
        /// </summary>
        private void RaiseGetEntityResponseEvent(IEntity entity)
        {
            if (OnGetEntityResponseEvent != null)
            {
                OnGetEntityResponseEvent(entity);
            }
        }

        /// <summary>
        /// entitys is null when the query failed and a reconstructed list when it succeeded.
        /// </summary>
        private void RaiseGetEntitiesByOwnerIdEvent(EntityId ownerId, IDatabaseCollection databaseCollection, List<IEntity> entitys)
        {
            if (OnGetEntitiesByOwnerIdResponseEvent != null)
            {
                OnGetEntitiesByOwnerIdResponseEvent(ownerId, databaseCollection, entitys);
            }
        }

        /// <summary>
        /// An empty list means nothing was submitted, and a null list means the request failed.
        /// </summary>
        private void RaiseAddEntityEvent(List<EntityId> entityIds)
        {
            if (OnAddEntityResponseEvent != null)
            {
                OnAddEntityResponseEvent(entityIds);
            }
        }

        /// <summary>
        /// Uses the same meaning of empty and null as the add event.
        /// </summary>
        private void RaiseDeleteEntityEvent(List<EntityId> entityIds)
        {
            if (OnDeleteEntityResponseEvent != null)
                OnDeleteEntityResponseEvent(entityIds);
        }

        /// <summary>
        /// Uses the same meaning of empty and null as the add event.
        /// </summary>
        private void RaiseUpdateEntityEvent(List<EntityId> entityIds)
        {
            if (OnUpdateEntityResponseEvent != null)
                OnUpdateEntityResponseEvent(entityIds);
        }
        
        #endregion
        /// <summary>
        /// Invokes all queued events
        /// </summary>
        public void Update()
        {
            // The count is checked on every pass, so events queued by a handler during this loop
            // also run before Update returns.
            while (eventQueue.Count > 0)
            {

                // The item is dequeued before it is invoked, so if a handler throws, that event is
                // gone and the remaining ones wait for the next Update.
                eventQueue.Dequeue().Invoke();
            }
        }

        /// <summary>
        /// Logs the current request queue, one entry for each pending request, with its registered
        /// type name and its string form. It changes nothing.
        /// </summary>
        public void DumpQueue()
        {
            Log.Debug("EntityManagerImpl::DumpQueue: Start Dumping Queue : " + DateTime.Now);
            Log.Debug("EntityManagerImpl::DumpQueue: Length: " + requestQueue.Count);
            int i = 0;
            // Iterating a Queue walks from oldest to newest, so the indexes reflect send order.
            foreach (object request in requestQueue)
            {
                Log.Debug("EntityManagerImpl::DumpQueue: [" + i + "] = " + TypeRegistry.GetRegisteredClassName(request.GetType()));
                Log.Debug("EntityManagerImpl::DumpQueue: [" + i + "] = " + request + "\n");
                i++;
            }
            Log.Debug("EntityManagerImpl::DumpQueue: End Dump Queue ----------------");
        }

        #region Inner Classes ********************************************************************

        /// <summary>
        /// A packaged version of asynchronous method calls to be executed all together
        /// </summary>
        private class AsyncInvoke
        {

            /// <summary>
            /// Resolved by RaiseEventAsync and invoked via reflection against scope.
            /// </summary>
            private MethodInfo methodInfo;

            /// <summary>
            /// Positional arguments for methodInfo. Their count and types must match its
            /// parameters, or the reflective call throws.
            /// </summary>
            private object[] parameters;

            /// <summary>
            /// Besides the call target, this field doubles as the already-used flag: Invoke sets it
            /// to null.
            /// </summary>
            private object scope;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="scope">The script object the method is to be called on</param>
            /// <param name="methodInfo">The method to be called asynchronously</param>
            /// <param name="parameters">Parameters for the method</param>
            public AsyncInvoke(object scope, MethodInfo methodInfo, object[] parameters)
            {
                // The parameters array is stored by reference, not copied.
                this.scope = scope;
                this.methodInfo = methodInfo;
                this.parameters = parameters;

                // If no parameters are given, create an array of
                // nulls for them so the user doesn't have to pass them explicitly.
                if (parameters == null)
                {
                    // Sizes the array to the method's parameter count. For
                    // RaiseGetEntityResponseEvent that is one null argument.
                    int paramCount = methodInfo.GetParameters().Length;
                    if (paramCount > 0)
                    {
                        // A parameterless method keeps a null array, which reflection accepts for
                        // methods with no parameters.
                        this.parameters = new object[paramCount];
                    }
                }
            }

            /// <summary>
            /// Runs the queued method once
            /// </summary>
            public void Invoke()
            {
                // A second Invoke fails here because the first one cleared scope.
                if (scope == null)
                    throw new InvalidOperationException("AsyncInvoke instances are one-use only. This instance has already been used and should be freed for garbage collection.");

                // Exceptions thrown by the target method come out wrapped by reflection, so they
                // surface from Update in that wrapped form.
                methodInfo.Invoke(scope, parameters);

                // clear out references to support cleanup if script singleton is destroyed.
                scope = null;
                // Clearing all three references lets the target and its arguments be collected
                // once the item has been used.
                methodInfo = null;
                parameters = null;
            }
        }
        #endregion
    }
    
}
