/// <summary>
/// Contract for objects that hold a DataChecker, can be validated, frozen and summed.
/// </summary>
public interface IValidater
{
	DataChecker Checker{get;}
	void InitChecker();
	bool IsValid();
	void Freeze();
	
	uint Sum();
}
