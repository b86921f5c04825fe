/*
 * Moves entity state between live entities and their transport or model forms, and walks
 * game-object hierarchies. Components are found by reflection in two ways: a component's own class
 * can carry the component attribute, or another component can hold it in a field marked with the
 * matching part attribute. SynchroniseEntity copies the identity fields first. It then hands data
 * components to SetComponent, which either copies values into an existing component of the same
 * type or stores the object in the matching part field. A static flag decides whether transport
 * synchronisation also pulls template components from the named prefab.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.exception;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.prefab.model;
using allalor.common.objectutils;
using allalor.common.patterns;
using Snowstorm.Serialization.Amf;
using com.garrarel.snowstorm.template.attribute;

namespace com.garrarel.entitysystem.entity
{
	public static class EntityUtility
	{
		/// <summary>
		/// Static, so the setting applies to every call in the process; only
		/// SynchroniseEntity(TransportEntity, IEntity) reads it.
		/// </summary>
		private static bool allowLegacyTemplates;

		public static bool AllowLegacyTemplates {
			get {
				return allowLegacyTemplates;
			}
			set {
				allowLegacyTemplates = value;
			}
		}

		public static void ResetIdRecursively (IEntity entity)
		{
			if (entity == null) throw new ArgumentNullException ("entity");
			
			// The cast selects the IGameObject overload; without it the call would resolve to this
			// method again and recurse without end.
			if (entity is IGameObject) ResetIdRecursively((IGameObject)entity);
			else entity.Id.Reset();
		}
		public static void ResetIdRecursively (IGameObject gameObject)
		{
			if (gameObject == null) throw new ArgumentNullException ("gameObject");
			
			// Breadth-first walk that uses the list as a queue: each pass takes the front entry
			// and appends its children, so every descendant is reached without recursion. For a
			// root R with children A and B, and C under A, ids are reset in the order R, A, B, C.
			var toCover = new List<IGameObject> { gameObject };
			while (toCover.Count > 0)
			{
				IGameObject current = toCover[0];
				toCover.RemoveAt (0);
				toCover.AddRange (current.Children);
				current.Id.Reset ();
			}
		}
		/// <summary>
		/// Sets child's Parent to parent, then recurses so each descendant's Parent points at the
		/// node directly above it, making the whole subtree under child consistent.
		/// </summary>
		public static void AjustHierarchy (IGameObject child, IGameObject parent)
		{
			if (child  == null) throw new ArgumentNullException ("child");
			if (parent == null) throw new ArgumentNullException ("parent");
			
			child.Parent = parent;
			
			foreach (var entity in child.Children) {
				AjustHierarchy (entity, child);
			}
		}
		
		public static void SynchroniseEntity(TransportEntity transport, IEntity entity)
		{
			if (transport == null) throw new ArgumentNullException ("transport");
			if (entity    == null) throw new ArgumentNullException ("entity");
			
			entity.Id       = transport.entityId;
			entity.OwnerId  = transport.ownerId;
			entity.ParentId = transport.parentId;
			
			// A null or empty transport name keeps the entity's current name instead of clearing
			// it.
			if (!string.IsNullOrEmpty (transport.name))
			{
				entity.Name = transport.name;
			}
			entity.PrefabName 	= transport.prefabName;
			entity.TemplateId 	= transport.templateId;

			// Template components are read from the prefab registered under the name assigned just
			// above, so PrefabName must be set before this step.
			if (AllowLegacyTemplates)
			{
				var prefab = PrefabManager.Instance.GetPrefab (entity.PrefabName);
				var templateComponents = GetTemplateComponents (prefab);
				SetTemplateComponent (entity, templateComponents);
			}

			// Runs after the optional prefab template step; an empty dataComponents list leaves
			// the components unchanged.
			SetDataComponent (entity, transport.dataComponents);
			PersistentAttributeUtil.SetPersistentKeyValue(entity, transport.keyValueStore);
		}

		/// <summary>
		/// Model counterpart of the transport overload: the name is always overwritten, even with
		/// null or empty, and neither TemplateId nor template components are touched.
		/// </summary>
		internal static void SynchroniseEntity(EntityModel model, IEntity entity)
		{
			if (model == null) throw new ArgumentNullException("model");
			if (entity == null) throw new ArgumentNullException("entity");
			
			entity.Id        = model.entityId;
			entity.OwnerId   = model.ownerId;
			entity.ParentId  = model.parentId;
			entity.Name      = model.name;
			entity.PrefabName = model.prefabName;
			SetDataComponent (entity, model.dataComponents);
			PersistentAttributeUtil.SetPersistentKeyValue(entity, model.keyValueStore);
		}
		
		public static List<object> GetDataComponents(IEntity entity)
		{
			return GetComponents (entity, typeof(DataComponentAttribute), typeof(DataComponentPartAttribute));
		}
		public static List<object> GetTemplateComponents(IEntity entity)
		{
			return GetComponents(entity, typeof(TemplateComponentAttribute), typeof(TemplateComponentPartAttribute));
		}
		/// <summary>
		/// Collects components in the order of entity.Components. A component whose own class
		/// declares the class attribute is added as is; inherited attributes do not count.
		/// Otherwise each of its part-marked fields, public or not, is read and any non-null value
		/// is added. So marked component A plus unmarked B holding part value c gives [A, c]. A
		/// part value whose class lacks the class attribute throws EntitySystemException, and null
		/// part fields are skipped.
		/// </summary>
		private static List<object> GetComponents(IEntity entity, Type componentClassAtribute, Type componentPartAttribute)
		{
			if (entity == null) throw new ArgumentNullException ("entity");
			
			List<object> components = new List<object> ();
			
			foreach (var component in entity.Components)
			{
				Type type = component.GetType();				
				if (type.IsDefined (componentClassAtribute, false))
				{
					components.Add (component);
				}
				else
				{
					var fields = type.GetFields (componentPartAttribute, 
					                             BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);					
					foreach (var field in fields)
					{
						var value = field.GetValue (component);
						if(value != null)
						{
							if(!value.GetType().IsDefined(componentClassAtribute, false)) 
								throw new EntitySystemException(string.Format("The field '{0}.{1}' has the [{2}] attribute, " +
								                                              "but its value does not have the [{3}] attribute.", 
								                                              type.Name, field.Name, 
								                                              componentPartAttribute, componentClassAtribute));
							
							components.Add (value);
						}
					}
				}
			}
			
			return components;
		}

		public static void SetDataComponent(IEntity entity, List<object> dataComponents)
		{
			SetComponent (entity, 
			              dataComponents, 
			              typeof(DataComponentAttribute), 
			              typeof(DataComponentPartAttribute));
		}
		public static void SetTemplateComponent(IEntity entity, List<object> templatesComponents)
		{
			SetComponent (entity, 
			              templatesComponents, 
			              typeof(TemplateComponentAttribute), 
			              typeof(TemplateComponentPartAttribute));
		}
		
		/// <summary>
		/// Applies incoming components, matching each by its exact runtime type. If the entity
		/// already has a component of that type, member values are copied into it. Otherwise the
		/// object itself goes into the part field whose declared type equals that type. An empty
		/// list returns before any checks run.
		/// </summary>
		private static void SetComponent(IEntity entity, List<object> components, Type componentClassAtribute, Type componentPartAttribute)
		{
			if (entity     == null) throw new ArgumentNullException ("entity");
			if (components == null) throw new ArgumentNullException ("dataComponents");
			if (components.Count == 0) return;
			
			// Maps each part field's declared type to the component that owns it and the field, so
			// an incoming object can be routed to its slot.
			var dataPartMapping = new Dictionary<Type, Pair<object, FieldInfo>> ();
			
			// create mappings for all existing data-component-parts
			foreach (var component in entity.Components)
			{
				Type type = component.GetType();
				FieldInfo[] fields = type.GetFields (componentPartAttribute);
				foreach (var field in fields)
				{
					// Two part fields with the same declared type, on one component or across
					// several, would make the target ambiguous, so this throws.
					if (dataPartMapping.ContainsKey (field.FieldType))
					{
						string message = string.Format ("Prefab=\"{0}\" has more then one DataComponent of Type='{1}'",
						                                entity.PrefabName, field.FieldType);
						throw new DuplicationDataComponentException (type, message);
					}
					
					var pair = new Pair<object, FieldInfo> (component, field);
					dataPartMapping.Add (field.FieldType, pair);
				}
			}
			
			// inject
			foreach (var component in components)
			{
				Type type = component.GetType();
				// Each incoming object must declare the class attribute itself, or
				// MissingAttributeException is thrown; objects earlier in the list stay applied.
				if(!type.IsDefined(componentClassAtribute, false)) 
					throw new MissingAttributeException(string.Format("Type='{0}' is excpected to have the class attribute [{1}]", 
					                                                  type, 
					                                                  componentClassAtribute));
			
				var dataComponent = entity.GetComponentByType(type, true);
				if (dataComponent != null)
				{
					ObjectUtils.CopyMembersValue(component, dataComponent);
				}
				else
				{
					Pair<object, FieldInfo> pair;
					// The lookup uses the exact runtime type, so a subclass instance does not
					// match a field declared as its base type.
					if (!dataPartMapping.TryGetValue(type, out pair))
					{
						throw new MissingComponentException (
							string.Format ("Prefab=\"{0}\" was expected to have a component of Type='{1}' but none was found.", 
							               entity.PrefabName, type));
					}
					// Stores the incoming object itself in the owning component's field rather
					// than copying its members.
					pair.second.SetValue (pair.first, component);
				}
			}
		}
		
		/// <summary>
		/// Returns, in component order, the GetClassAlias name of each component whose class
		/// declares RemoteScriptAttribute directly; with none, the list is empty.
		/// </summary>
		public static List<string> GetRemoteClassCNames(IEntity entity)
		{
			if (entity == null) throw new ArgumentNullException ("entity");
			
			var remoteScripts = new List<string> ();
			
			foreach (var component in entity.Components)
			{
				Type type = component.GetType();
				if (type.IsDefined (typeof(RemoteScriptAttribute), false))
				{
					remoteScripts.Add (type.GetClassAlias());
				}
			}
			
			return remoteScripts;
		}
	}
}
