// Stand-in for iFruitAddon2: a phone contact that raises Answered once a call to it has rung for DialTimeout ms.
namespace iFruitAddon2
{
	public delegate void ContactAnsweredEvent(iFruitContact contact);

	public class iFruitContact
	{
		public iFruitContact(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public ContactIcon Icon { get; set; }

		public bool Active { get; set; }

		public int DialTimeout { get; set; }

		public event ContactAnsweredEvent Answered;

		internal void OnAnswered()
		{
			ContactAnsweredEvent handler = Answered;
			if (handler != null)
			{
				handler(this);
			}
		}
	}
}
