/// <summary>
/// Exposes a read-only property name for implementing types to report.
/// </summary>
public interface IGenericProperty {
	string propertyName { get; }
}
