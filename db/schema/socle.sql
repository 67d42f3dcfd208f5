-- Tables and columns used only by the Socle services (src/Socle/DistributedService). Loaded after db/schema.sql.

create table if not exists AppConfiguration (
    id serial primary key,
    project_id int not null,
    code varchar(255) not null,
    label varchar(255),
    value text
);

-- Resources assigned to a destination (PMList list); an organisation's destination is Organisation.listid.
create table if not exists DestinationResource (
    list_id int not null,
    idea_id int not null,
    assigner_id int,
    mandatory boolean not null default false,
    cdate timestamp not null default now(),
    primary key (list_id, idea_id)
);

alter table IdeaAsgn add column if not exists assigner_id int;
alter table IdeaAsgn add column if not exists assigner_kind int;
alter table IdeaAsgn add column if not exists mandatory boolean not null default false;
alter table IdeaAsgn add column if not exists excluded boolean not null default false;
alter table IdeaAsgn add column if not exists source_assign_id int;

alter table Organisation add column if not exists description text;
alter table Organisation add column if not exists address varchar(500);
alter table Organisation add column if not exists illustration varchar(500);
alter table Organisation add column if not exists author_id int;
