/*
 * Parses a brace-delimited block into an Element described by a definition. The block may start
 * with an optional quoted id. Each entry is matched by name against the include directive or
 * against the definition's non-meta items, until the closing brace. A matched entry is parsed by
 * its item's unit, or by the option-list unit if it starts with '!', and added as an option.
 * ParseWithId expects the cursor at the opening brace.
 */
namespace com.daldarix.biparser.dalifile.dalformat {
	public class GenericSerializerUnit:GenericSerializerUnitBase {
		private readonly IncludeSerializerUnit includeSerializer;
		private readonly bipdef.Item includeSerializerParseItem;
		private bipdef.Item includeSerializerItem;

		//=========================================================================
		public GenericSerializerUnit(DaliSerializer daliSerializer, bipdef.Definition definition) 
			: base(daliSerializer, definition)  {
			// The include unit is fetched by key at construction, so it has to be registered
			// beforehand. Its item 1 supplies the name matched in the input.
			includeSerializer = (IncludeSerializerUnit) daliSerializer.GetParser("#include");
			includeSerializerItem = includeSerializer.GetDefinition().GetItem(0);
			includeSerializerParseItem = includeSerializer.GetDefinition().GetItem(1);
		}

		//=========================================================================
		public override dalelements.TypedValue Parse(dalelements.Element parent) {
			DaliSerializer serializer = GetSerializer();

			serializer.AdvanceToNonSpace();

			string id = null;
			if (serializer.GetCurrentByte() == '"') {
				id = serializer.ReadQuotedString();
				serializer.AdvanceToNonSpace();
			}
			return ParseWithId(id, parent);
		}

		//=========================================================================
		public override dalelements.TypedValue ParseWithId(string id, dalelements.Element parent) {
			bipdef.Definition definition = GetDefinition();
			var element = new dalelements.Element( definition, parent);
			element.SetId(id);

			// The id becomes a meta option only when the definition's first item is named id;
			// otherwise it is kept only through SetId.
			if (!bipplatform.StringUtils.IsNullOrEmpty(id)) {
				bipdef.Item idItem = definition.TryGetItem(0);
				if (idItem != null) {
					if ("id".Equals( idItem.GetName())) {
						AddMetaItem(element, idItem, id);
					}
				}
			}

			DaliSerializer serializer = GetSerializer();

			// Input that does not start with a brace falls through to the "Unexpected." error.
			if (serializer.GetCurrentByte() == LeftBrace) {
				serializer.ReadPast(LeftBrace);

				while (true) {
					serializer.AdvanceToNonSpace();
					if (serializer.GetCurrentByte() == RightBrace) {
						serializer.ReadPast(RightBrace);
						return Wrap(element);
					}

					bool valueParsed = false;
					if (serializer.Match(includeSerializerParseItem.GetNameInBytes())) {
						valueParsed = true;
						dalelements.TypedValue val = includeSerializer.Parse(element);

						// With include loading on, the parsed include is pushed onto the
						// serializer; otherwise it is stored as an option under the include item's
						// name.
						if (serializer.GetLoadIncludeFiles()) {
							serializer.Push((dalelements.IncludeElement)val.GetValue());
						}
						else {
							element.AddOption(includeSerializerParseItem.GetName(),
																			includeSerializerParseItem,
																			val);
						}
					}
					else {
						// Items are tried in definition order and the first match wins. Meta items
						// are never matched from the input.
						foreach (bipdef.Item item in definition.GetItems()) {
							if (!item.GetIsMeta()) {
								if (serializer.Match(item.GetNameInBytes())) {
									serializer.AdvanceToNonSpace();
									dalelements.TypedValue val;
									// A '!' before the value makes it parse as an option list, and
									// a resulting element is flagged procedural, which the writer
									// emits as " ! ".
									if (serializer.GetCurrentByte() == '!') {
										serializer.ReadPast((byte) '!');
										try {
											val = serializer.GetParser("optionList").Parse(element);
										}
										catch (System.Exception e) {
											// The exception is rethrown with the item name and the
											// definition name added.
											throw serializer.CreateError(e, "Caught error parsing {0} of type {1}",
												                                                  item.GetName(), 
												                                                  definition.GetName());
										}

										var ev = val.GetValue() as dalelements.Element;
										if (ev != null)
											ev.SetIsProcedural(true);
									}
									else {
										try {
											val = ((IItemSerializerUnit) item.GetSerializerUnit()).Parse(element);
										}
										catch (System.Exception e) {
											throw serializer.CreateError(e, "Caught error parsing {0} of type {1}", 
												                                                item.GetName(),
												                                                definition.GetName());
										}
									}
									element.AddOption(item.GetName(), item, val);
									valueParsed = true;
									break;
								}
							}
						}
					}

					if (!valueParsed) {
						throw serializer.CreateError("Unknown element << {0} >>, while parsing element {1} id {2} (def {3} / {4})",
																															serializer.GetCurrentForError(),
																															element.GetName(),
																															element.GetId(),
																															definition.GetName(),
																															definition.GetClassName());
					}
					// For non-element definitions, a single comma between entries is skipped.
					if (!GetIsElement()) {
						// chain of item + more items...
						serializer.AdvanceToNonSpace();
						if (serializer.GetCurrentByte() == ',') {
							serializer.AdvanceSingleCharacter();
						}
					}
				}
			}
			throw serializer.CreateError("Unexpected.");
		}

		//=========================================================================
		protected void AddMetaItem(dalelements.Element el, bipdef.Item item, object what) {
			el.AddOption(item.GetName(), item, what);
		}
	}
}
