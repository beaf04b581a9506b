create table [dbo].[$SchemaUser$_Interface] ([Id] int identity(1,1) not null primary key)
